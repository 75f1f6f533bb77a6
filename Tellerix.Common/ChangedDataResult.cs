/*
 * Holds the outcome of a change query: items split into created, updated and deleted lists, items
 * that failed paired with their exception, and an optional watermark time. The shorter
 * constructors chain down to the full one, filling missing lists with new empty lists and the
 * watermark with null. Lists are stored and returned by reference, so the caller that built the
 * result and every reader share the same list objects. Only the watermark can be replaced after
 * construction.
 */
namespace Tellerix.Common {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Util.Common;

    public class ChangedDataResult<T> {
        private readonly IList<T> createdItems;
        private readonly IList<T> updatedItems;
        private readonly IList<T> deletedItems;
        /// <summary>
        /// Each pair links an item to the exception raised while handling it.
        /// </summary>
        private readonly IList<Pair<T, Exception>> erroredItems;
        private DateTime? changeWatermark;

        /// <summary>Initializes a new instance of the ChangedDataResult class.</summary>
        /// <param name="erroredItems">errored items are typically items that could not be retrieved and deserialized</param>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification =
            "Alternative is to define own Pair Non-Generic Pair which is not any different")]
        public ChangedDataResult(IList<T> createdItems, IList<T> updatedItems, IList<T> deletedItems,
            IList<Pair<T, Exception>> erroredItems, DateTime? changesTime) {
            // No null checks: a null list passed here is returned as null by its getter.
            this.createdItems = createdItems;
            this.updatedItems = updatedItems;
            this.deletedItems = deletedItems;
            this.erroredItems = erroredItems;
            // The changesTime argument becomes ChangeWatermark; null means no watermark is known.
            this.changeWatermark = changesTime;
        }

        /// <summary>Initializes a new instance of the ChangedDataResult class.</summary>
        /// <param name="erroredItems">errored items are typically items that could not be retrieved and deserialized</param>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification =
            "Alternative is to define own Pair Non-Generic Pair which is not any different")]
        public ChangedDataResult(IList<T> createdItems, IList<T> updatedItems, IList<T> deletedItems,
            IList<Pair<T, Exception>> erroredItems)
            : this(createdItems, updatedItems, deletedItems, erroredItems, default(DateTime?)) {}

        /// <summary>Initializes a new instance of the ChangedDataResult class.</summary>
        public ChangedDataResult(IList<T> createdItems, IList<T> updatedItems, IList<T> deletedItems)
            : this(createdItems, updatedItems, deletedItems, new List<Pair<T, Exception>>(), default(DateTime?)) {}

        /// <summary>
        /// All four lists start empty and writable, so a caller can build the result by adding
        /// items through the getters.
        /// </summary>
        public ChangedDataResult()
            : this(new List<T>(), new List<T>(), new List<T>()) {}

        public IList<T> CreatedItems {
            get { return this.createdItems; }
        }

        public IList<T> UpdatedItems {
            get { return this.updatedItems; }
        }

        public IList<T> DeletedItems {
            get { return this.deletedItems; }
        }

        [SuppressMessage("Microsoft.Design", "CA1006", Justification =
            "Alternative is to define own Pair Non-Generic Pair which is not any different")]
        public IList<Pair<T, Exception>> ErroredItems {
            get { return this.erroredItems; }
        }

        public DateTime? ChangeWatermark {
            get { return this.changeWatermark; }
            // Lets a caller stamp the watermark after the lists have been filled.
            set { this.changeWatermark = value; }
        }
    }
}
