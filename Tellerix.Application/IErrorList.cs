using System.ComponentModel;

namespace Tellerix.Application
{
    /// <summary>
    /// List of sync errors.
    /// </summary>
    public interface IErrorList
    {
        /// <summary>
        /// Fired when the list changes.
        /// </summary>
        event ListChangedEventHandler ListChanged;

        /// <summary>
        /// Number of errors in the list.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Object used to synchronize access to the list.
        /// </summary>
        object SyncRoot { get; }

        /// <summary>
        /// Gets the error at the given index.
        /// </summary>
        /// <param name="index">Index of the error</param>
        /// <returns>The error item</returns>
        ErrorItem this[int index] { get; }

        /// <summary>
        /// Adds an error to the list.
        /// </summary>
        /// <param name="item">Error item</param>
        void Add(ErrorItem item);

        /// <summary>
        /// Clears the list.
        /// </summary>
        void Clear();

        /// <summary>
        /// Checks whether an error with the given id is in the list.
        /// </summary>
        /// <param name="errorId">Error id</param>
        /// <returns>True if found</returns>
        bool Contains(string errorId);
    }
}
