namespace Tellerix.Application
{
    using System.ComponentModel;
    using Tellerix.Common;

    /// <summary>
    /// Error list that allows for concurrent reads of different values, and serialized writes
    /// </summary>
    internal sealed class ErrorCollection : IErrorList
    {
        /// <summary> ErrorCollection we use underneath
        /// </summary>
        private readonly ErrorCollectionCore coreList;

        /// <summary> Synchronization root
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary> Initializes a new instance of the <see cref="ErrorCollection"/> class 
        /// </summary>
        public ErrorCollection()
        {
            // The core raises its events with this wrapper as the sender, so handlers never see
            // the inner collection.
            this.coreList = new ErrorCollectionCore(this);
        }

        /// <summary> Add/Remove handler for list changed event.  The events are raised inside the collection lock so that clients will see events in the order the things actually happen.
        /// </summary>
        public event ListChangedEventHandler ListChanged
        {
            // Handlers run inside the caller's lock on SyncRoot, so a handler that blocks waiting
            // on another thread which needs that lock will deadlock.
            add { this.coreList.ListChanged += value; }
            remove { this.coreList.ListChanged -= value; }
        }
      
        #region IErrorList Members

        /// <summary> Gets a root for synchronization
        /// </summary>
        public object SyncRoot
        {
            // External code can lock this same object to make several calls atomic, for example
            // Count followed by the indexer.
            get 
            {
                return this.syncRoot; 
            }
        }

        /// <summary> Gets the number of error items we have.
        /// Provides thread safety.
        /// </summary>
        public int Count
        {
            get 
            {
                lock (this.syncRoot)
                {
                    return this.coreList.Count;
                }
            }
        }

        /// <summary> Gets the error item at the specified position.
        /// Provides thread safety.
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Error</returns>
        public ErrorItem this[int index]
        {
            get
            {
                lock (this.syncRoot)
                {
                    // An out-of-range index throws ArgumentOutOfRangeException from the base
                    // collection while the lock is held.
                    return this.coreList[index];
                }
            }
        }

        /// <summary> Adds an error item to the list of errors.
        /// Provides thread safety
        /// </summary>
        /// <param name="item">Error Item</param>
        public void Add(ErrorItem item)
        {
            lock (this.syncRoot)
            {
                // Items are keyed by ErrorItemId. Adding a second item with the same id throws
                // ArgumentException from KeyedCollection.
                this.coreList.Add(item);
            }
        }

        /// <summary> Clears the contents of the list.
        /// Provides thread safety.
        /// </summary>
        public void Clear()
        {
            lock (this.syncRoot)
            {
                this.coreList.Clear();
            }
        }

        /// <summary> Determines if the given error is in the list.
        /// Provides thread safety.
        /// </summary>
        /// <param name="errorId">Error Id</param>
        /// <returns>True if errorId is present in collection</returns>
        public bool Contains(string errorId)
        {
            lock (this.syncRoot)
            {
                // The lookup is by key, so it matches on ErrorItemId, not on item equality.
                return this.coreList.Contains(errorId);
            }
        }
        #endregion

        /// <summary> Core implementation of error collection
        /// </summary>
        private sealed class ErrorCollectionCore : System.Collections.ObjectModel.KeyedCollection<string, ErrorItem>
        {
            /// <summary> Outer class whose lock we must use for synchronization
            /// </summary>
            private readonly IErrorList parentClass;

            /// <summary> Initializes a new instance of the ErrorCollectionCore class
            /// </summary>
            /// <param name="parentClass">Parent Class</param>
            public ErrorCollectionCore(IErrorList parentClass)
            {
                this.parentClass = parentClass;
            }

            #region Change Notification Event handling

            /// <summary> Backing store for ListChanged event.
            /// </summary>
            private ListChangedEventHandler listChangedEvent;

            /// <summary> Event that gets raised when our contents have changed.
            /// </summary>
            public event ListChangedEventHandler ListChanged
            {
                add
                {
                    ListChangedEventHandler handler;
                    // Add and remove use a lock-free compare-and-swap loop. If another thread
                    // changed the delegate between the read and the swap, the loop retries with
                    // the new value.
                    ListChangedEventHandler location1 = this.listChangedEvent;

                    do
                    {
                        handler = location1;
                        ListChangedEventHandler handler2 = (ListChangedEventHandler)System.Delegate.Combine(handler, value);
                        location1 = System.Threading.Interlocked.CompareExchange(ref this.listChangedEvent, handler2, handler);
                    }
                    while ((object)location1 != (object)handler);
                }

                remove
                {
                    ListChangedEventHandler handler;
                    ListChangedEventHandler location1 = this.listChangedEvent;

                    do
                    {
                        handler = location1;
                        ListChangedEventHandler handler2 = (ListChangedEventHandler)System.Delegate.Remove(handler, value);
                        location1 = System.Threading.Interlocked.CompareExchange(ref this.listChangedEvent, handler2, handler);
                    }
                    while ((object)location1 != (object)handler);
                }
            }
            #endregion

            #region Methods to manage core store contents
            /// <summary> Gets the key for the item, used by the base collection for storing items.
            /// </summary>
            /// <param name="item">Error item</param>
            /// <returns>Key for the item</returns>
            protected override string GetKeyForItem(ErrorItem item)
            {
                // Items are keyed by ErrorItemId, so each error id can appear at most once.
                return item.ErrorItemId;
            }

            /// <summary> Inserts an item into the list.
            /// </summary>
            /// <param name="index">Index</param>
            /// <param name="item">Error Item</param>
            protected override void InsertItem(int index, ErrorItem item)
            {
                // The event fires only after the base insert succeeds. A rejected duplicate raises
                // nothing.
                base.InsertItem(index, item);

                this.FireListChanged(ListChangedType.ItemAdded, index);
            }

            /// <summary> Sets an error item to a new value.
            /// </summary>
            /// <param name="index">Index</param>
            /// <param name="item">Error Item</param>
            protected override void SetItem(int index, ErrorItem item)
            {
                base.SetItem(index, item);

                this.FireListChanged(ListChangedType.ItemChanged, index);
            }

            /// <summary> Removes an item from storage. 
            /// </summary>
            /// <param name="index">Index</param>
            protected override void RemoveItem(int index)
            {
                base.RemoveItem(index);

                this.FireListChanged(ListChangedType.ItemDeleted, index);
            }

            /// <summary> Clears the collection.
            /// </summary>
            protected override void ClearItems()
            {
                base.ClearItems();

                // Reset carries index -1, because a clear affects no single position.
                this.FireListChanged(ListChangedType.Reset, -1);
            }

            /// <summary> Fires our event.
            /// </summary>
            /// <param name="changeType">Type of change</param>
            /// <param name="index">Index</param>
            private void FireListChanged(ListChangedType changeType, int index)
            {
                // it must be done inside the SyncRoot lock so that the event consumers see changes in the order they actually occur.
                if (this.listChangedEvent != null)
                {
                    // The event is raised with the outer list as sender. The field is read twice,
                    // so a handler removed concurrently between the check and the call can make
                    // the call see null.
                    this.listChangedEvent(this.parentClass, new ListChangedEventArgs(changeType, index));
                }
            }
            #endregion
        }
    }
}
