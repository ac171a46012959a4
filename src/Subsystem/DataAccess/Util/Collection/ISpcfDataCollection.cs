namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection {

    /// <summary>
    /// Common contract of data lists, sets and maps: freezing, dirty tracking and change notification.
    /// </summary>
    public interface ISpcfDataCollection {

        /// <summary>
        /// Freezes the collection: from now on every change throws SpcfInvalidOperationException.
        /// </summary>
        void SetUnmodifiable();

        /// <summary>
        /// Turns dirty tracking on: later changes mark the collection dirty and call the notifier.
        /// </summary>
        void EnableDirtyTracking();

        /// <summary>
        /// Resets the dirty mark.
        /// </summary>
        void ClearDirty();

        /// <summary>
        /// True once a change notifier has been registered.
        /// </summary>
        bool IsNotifierSet();

        /// <summary>
        /// Stores the notifier to call on changes, replacing any earlier one.
        /// </summary>
        void RegisterCollectionChangedNotifier(ISpcfCollectionChangedNotifier notifier);
    }
}
