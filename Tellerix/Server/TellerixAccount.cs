namespace Tellerix.Server
{
    using System;
    using Tellerix.Util.Common;

    /// <summary>
    /// An Object based representation of Account object in Tellerix Server.
    ///</summary>
    public class TellerixAccount : TellerixRecord, ITellerixAccount
    {
        /// <summary>
        /// Uses the same field name as TellerixRecord.FieldName, so AccountName and DisplayName read
        /// and write one field.
        /// </summary>
        internal const string FieldAccountName = "Name";

        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixAccount"/> class.
        /// </summary>
        public TellerixAccount()
            : base(TellerixEntityType.Account)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixAccount"/> class.
        /// </summary>
        public TellerixAccount(TellerixRecordId id)
            : base(id, TellerixEntityType.Account)
        {
        }

        /// <summary>
        /// Gets or sets the name of the account.
        /// </summary>
        /// <value>The name of the account.</value>
        public string AccountName
        {
            get
            {
                return this.GetString(FieldAccountName);
            }

            set
            {
                // Null is rejected, but a blank name passes this check and is then removed by the
                // string trimming in the base store.
                ErrorCheck.NotNull(value, "value");
                this.SetString(FieldAccountName, value); 
            }
        }
    }
}
