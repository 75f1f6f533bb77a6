using System.Globalization;
using Tellerix.Util.Common;
using System.Diagnostics.CodeAnalysis;
using Tellerix.Common;

namespace Tellerix.Server
{
    /// <summary>
    /// An Object based representation of Contact object in Tellerix Server.
    /// </summary>
    public class TellerixContact : TellerixRecord, ITellerixContact, IContact
    {
        /// <summary>
        /// The field IsPersonAccount field name
        /// </summary>
        public const string FieldIsPersonAccount = "ISPERSONACCOUNT";
        
        /// <summary>
        /// The field accountid field name
        /// </summary>
        public const string FieldAccountId = "ACCOUNTID";

        /// <summary>
        /// The Email field name
        /// </summary>
        public const string FieldEmail = "EMAIL";

        internal const string FieldLastName = "LASTNAME";
        internal const string FieldFirstName = "FIRSTNAME";
        internal const string FieldSalutation = "SALUTATION";
        internal const string FieldReportsToId = "REPORTSTOID";

        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixContact"/> class.
        /// </summary>
        public TellerixContact()
            : base(TellerixEntityType.Contact)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixContact"/> class.
        /// </summary>
        public TellerixContact(TellerixRecordId id)
            : base(id, TellerixEntityType.Contact)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixContact"/> class.
        /// </summary>
        public TellerixContact(TellerixRecordId id, TellerixRecordId accountId)
            : base(id, TellerixEntityType.Contact)
        {
            //Account Id is a required field so just passing it to the setter
            this.AccountId = accountId;
        }

        #region IContact Members

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        public string FirstName
        {
            get
            {
                return this.GetString(FieldFirstName);
            }

            set
            {
                ErrorCheck.NotNull(value, "value");
                this.SetString(FieldFirstName, value); 
            }
        }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>The last name.</value>
        public string LastName
        {
            get
            {
                return this.GetString(FieldLastName);
            }

            set
            {
                ErrorCheck.NotNull(value, "value");
                this.SetString(FieldLastName, value); 
            }
        }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        /// <value>The email address.</value>
        public string Email
        {
            get
            {
                return this.GetString(FieldEmail);
            }

            set
            {
                ErrorCheck.NotNull(value, "value");
                this.SetString(FieldEmail,  value);
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the account id.
        /// </summary>
        /// <value>The account id.</value>
        public TellerixRecordId AccountId
        {
            get
            {
                return this.GetFieldAsTellerixRecordId(FieldAccountId);
            }

            set
            {
                ErrorCheck.NotNull(value, "value");
                this.SetFieldAsTellerixRecordId(FieldAccountId, value);
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this TellerixContact is a person acocunt.
        /// </summary>
        /// <value><c>true</c> if it is a person account or else <c>false</c>.</value>
        public bool IsPersonAccount
        {
            get
            {
                bool? result = this.GetBoolean(FieldIsPersonAccount);

                // A missing or unparsed value is reported as false, never as null.
                if (result.HasValue == false)
                {
                    return false;
                }
                else
                {
                    return result.GetValueOrDefault();
                }
            }

            set
            {
                this.SetBoolean(FieldIsPersonAccount, value);
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override string DisplayName
        {
            get
            {
                // Always yields first and last name joined by one space, so a contact with no
                // names gives " ". It never falls back to the id as the base DisplayName does.
                return string.Format(CultureInfo.InvariantCulture, "{0} {1}", this.FirstName ?? string.Empty, this.LastName ?? string.Empty);
            }
        }
       
        #region Overrides

        /// <summary>
        /// Sets the value of the field to the internal store.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="value">The value to be set.</param>
        [SuppressMessage("Microsoft.Performance", "CA1800", Justification = "It is done at differnt condidtions")]
        [SuppressMessage("Microsoft.Globalization", "CA1308", Justification = "Email need to be lower case")]
        protected override void SetFieldValueCore(string fieldName, object value)
        {
            // Field names are compared case-insensitively, so "Email" and "email" are lowercased
            // just like "EMAIL".
            switch (fieldName.ToUpperInvariant())
            {
                case TellerixContact.FieldEmail:
                    if (value != null)
                    {
                        value = ((string)value).ToLowerInvariant();
                    }

                    break;
            }

            base.SetFieldValueCore(fieldName, value);
        }

        #endregion Overrides
    }
}
