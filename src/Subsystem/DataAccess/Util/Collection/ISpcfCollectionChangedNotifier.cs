namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {

    /// <summary>
    /// Callback a data collection uses to tell its owner that its content changed.
    /// </summary>
    public interface ISpcfCollectionChangedNotifier {

        /// <summary>
        /// Called after each change to the content of the collection, while dirty tracking is on.
        /// </summary>
        void OnCollectionChanged();
    }
}
