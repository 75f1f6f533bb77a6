namespace Tellerix.Synchronization
    {
	using System;

	/// <summary>
    /// Collection of counters for type of change operation
	/// </summary>
	public class CreateUpdateDeleteRecordCount : ICloneable
		{
		/// <summary>
		/// Gets count of creates in the sync operation
		/// </summary>
        public int Creates { get; internal set; }

		/// <summary>
		/// Gets count of updates in the sync operation
		/// </summary>
        public int Updates { get; internal set; }

		/// <summary>
		/// Gets count of deletes in the sync operation
		/// </summary>
        public int Deletes { get; internal set; }

		/// <summary>
		/// Gets total count of creates, updates and deletes in the sync operation
		/// </summary>
		public int TotalCreateUpdateDeletes
			{
			get 
				{
			    // Requested totals; for example, 3 creates, 2 updates and 1 delete give 6.
			    return this.Creates + this.Updates + this.Deletes;
				}
			}

		/// <summary>
		/// Gets count of successful creates in the sync operation
		/// </summary>
		public int SuccessfulCreates { get; internal set; }

		/// <summary>
		/// Gets count of successful updates in the sync operation
		/// </summary>
		public int SuccessfulUpdates { get; internal set; }

		/// <summary>
		/// Gets count of successful deletes in the sync operation
		/// </summary>
		public int SuccessfulDeletes { get; internal set; }

		/// <summary>
		/// Gets total count of successful creates/updates/deletes in the sync operation
		/// </summary>
		public int TotalSuccessfulCreateUpdateDeletes
			{
			get 
				{
				// Successes only; the gap to the requested total is made up of ignored and errored
				// records.
				return this.SuccessfulCreates + this.SuccessfulUpdates + this.SuccessfulDeletes;
				}
			}			

		/// <summary>
		/// Gets count of ignored creates in the sync operation
		/// </summary>
        public int IgnoredCreates { get; internal set; }

		/// <summary>
		/// Gets count of ignored updates in the sync operation
		/// </summary>
        public int IgnoredUpdates { get; internal set; }

		/// <summary>
		/// Gets count of ignored deletes in the sync operation
		/// </summary>
        public int IgnoredDeletes { get; internal set; }

		/// <summary>
		/// Gets total count of ignored creates/updates/deletes in the sync operation
		/// </summary>
        public int TotalIgnoredCreateUpdateDeletes
			{
			get 
				{
				return this.IgnoredCreates + this.IgnoredUpdates + this.IgnoredDeletes;
				}
			}

		/// <summary>
		/// Gets count of error in sync operation
		/// </summary>
        public int Errored { get; internal set; }

		/// <summary>
        /// Returns a copy of the current instance
		/// </summary>
		/// <returns>The copy of this object</returns>
		public object Clone()
			{
			// Every counter is copied field by field, so a new counter added to the class must
			// also be added here.
			CreateUpdateDeleteRecordCount result = new CreateUpdateDeleteRecordCount();

		    result.Creates = this.Creates;
			result.Updates = this.Updates;
			result.Deletes = this.Deletes;
			result.SuccessfulCreates = this.SuccessfulCreates;
			result.SuccessfulUpdates = this.SuccessfulUpdates;
			result.SuccessfulDeletes = this.SuccessfulDeletes;
            result.IgnoredCreates = this.IgnoredCreates;
			result.IgnoredUpdates = this.IgnoredUpdates;
			result.IgnoredDeletes = this.IgnoredDeletes;
			result.Errored = this.Errored;
			return result;
			}

		/// <summary>
        /// Sets initial count of creates/updates/deletes and resets all other counters
		/// </summary>
		/// <param name="creates">Initial count for creates</param>
		/// <param name="updates">Initial count for updates</param>
		/// <param name="deletes">Initial count for deletes</param>
        internal void SetTotalCreateUpdateDelete(int creates, int updates, int deletes)
			{
            // The totals are set and every other counter is reset to zero, so the counts of a new
            // sync never carry over values from the last one.
            this.Creates = creates;
			this.Updates = updates;
			this.Deletes = deletes;
			this.SuccessfulCreates = 0;
			this.SuccessfulUpdates = 0;
			this.SuccessfulDeletes = 0;
            this.IgnoredCreates = 0;
			this.IgnoredUpdates = 0;
			this.IgnoredDeletes = 0;
			this.Errored = 0;
			}
		}
	}
