namespace Intuit.Jalrato.Foundations.Portability.Collections {

    /// <summary>
    /// Forward-only walk over the items of a collection, Java style: test HasNext(), then take Next().
    /// </summary>
    public interface ISpcfIterator<T> {

        /// <summary>
        /// True while Next() has another item to return.
        /// </summary>
        bool HasNext();

        /// <summary>
        /// Returns the next item and moves past it.
        /// </summary>
        T Next();
    }
}
