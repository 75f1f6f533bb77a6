namespace Tellerix.Outlook
{
    using System.Collections.Generic;
	using System.Globalization;
    using Tellerix.Common;
    using Tellerix.Common.Utilities;
    using Tellerix.Util.Common;
    
	/// <summary>
	/// Represents outlook ol contact
	/// </summary>
	public class OLContact : OLRecord, IOLContact
	{
        internal const string FieldFirstName = "FIRSTNAME";
        internal const string FieldLastName = "LASTNAME";
        internal const string FieldEmail = "EMAIL1ADDRESS";
        /// <summary>
        /// Public, unlike the other field names, so code outside this assembly can refer to the
        /// company field.
        /// </summary>
        public const string FieldCompanyName = "COMPANYNAME";
        internal const string FieldFullName = "FULLNAME";

        internal const string FieldAssistantTelephoneNumber = "ASSISTANTTELEPHONENUMBER";
        internal const string Business2TelephoneNumber = "BUSINESS2TELEPHONENUMBER";
        internal const string BusinessTelephoneNumber = "BUSINESSTELEPHONENUMBER";
        internal const string CallbackTelephoneNumber = "CALLBACKTELEPHONENUMBER";
        internal const string CarTelephoneNumber = "CARTELEPHONENUMBER";
        internal const string CompanyMainTelephoneNumber = "COMPANYMAINTELEPHONENUMBER";
        internal const string Home2TelephoneNumber = "HOME2TELEPHONENUMBER";
        internal const string HomeTelephoneNumber = "HOMETELEPHONENUMBER";
        internal const string MobileTelephoneNumber = "MOBILETELEPHONENUMBER";
        internal const string OtherTelephoneNumber = "OTHERTELEPHONENUMBER";
        internal const string PrimaryTelephoneNumber = "PRIMARYTELEPHONENUMBER";
        internal const string RadioTelephoneNumber = "RADIOTELEPHONENUMBER";
        internal const string TTYTDDTelephoneNumber = "TTYTDDTELEPHONENUMBER";

        internal const string FieldHomeFaxNumber = "HOMEFAXNUMBER";
        internal const string FieldBusinessFaxNumber = "BUSINESSFAXNUMBER";
        internal const string FieldOtherFaxNumber = "OTHERFAXNUMBER";

        /// <summary>
        /// Default message class for Outlook.Contacts
        /// </summary>
        public const string MessageClass = "IPM.Contact";
        
		/// <summary>
		/// List of standard fields for this entity.
		/// </summary>
		private static readonly string[] OLContactStandardFieldNames = new string[]
															  {
                                                                  FieldName,
                                                                  FieldFullName,
																  FieldLastModified,
																  FieldCreated,
																  FieldFirstName,
																  FieldLastName,
																  FieldEmail,
                                                                  FieldCompanyName,
                                                                  FieldSensitivity,
                                                                  FieldCategories
															  };
		/// <summary>
		/// Basic field names used by the Outlook cache
		/// </summary>
		private static readonly string[] OLContactBasicFieldNames = new string[]
                                                               {
                                                                      FieldName,
                                                                      FieldFullName,
																	  FieldLastModified,
																	  FieldCreated,
                                                                      FieldSensitivity,
                                                                      FieldCategories
																  };

		/// <summary>
		/// Constructs an instance of OLContact.  Used by client consumers.
		/// </summary>
		public OLContact() : base(OLEntityType.Contact)
		{
		}
        
        /// <summary>
        /// Creates an instance of OLRecord.  Used by internal code.
        /// </summary>
        /// <param name="id">unique outlook entry id</param>
        public OLContact(OLRecordId id)
            : base(id, OLEntityType.Contact)
        {
        }

		/// <summary>
		/// Gets/sets first name
        /// </summary>
		public string FirstName
		{
			get
			{
                return GetString(FieldFirstName);
			}

			set
            {
                // Null is rejected, but an empty string is stored as given.
                ErrorCheck.NotNull(value, "value");
                SetString(FieldFirstName, value);
			}
		}

		/// <summary>
		/// Gets/sets last name
        /// </summary>
		public string LastName
		{
			get
			{
                return GetString(FieldLastName);
			}

			set
			{
				ErrorCheck.NotNull(value, "value");
                SetString(FieldLastName, value);
			}
		}

		/// <summary>
		/// Gets/sets email address
        /// </summary>
		public string Email
		{
			get
			{
                return GetString(FieldEmail);
			}

			set
            {
                ErrorCheck.NotNull(value, "value");
                SetString(FieldEmail, value);
			}
		}

        /// <summary>
        /// Gets/sets company name
        /// </summary>
        public string CompanyName
        {
            get
            {
                return GetString(FieldCompanyName);
            }

            set
            {
                ErrorCheck.NotNull(value, "value");
                SetString(FieldCompanyName, value);
            }
        }

		/// <summary>
		/// Gets display name of contact
		/// </summary>
		public override string DisplayName
		{
			get
			{
				// Get display name of contact, using only the first and last names, separated by a space.  We don't want to use
				// the concatenated name from outlook because it will include other things like company names in brackets.
                return string.Format(CultureInfo.InvariantCulture, "{0} {1}", (FirstName ?? string.Empty), (LastName ?? string.Empty));
			}
		}

        /// <summary>
        /// Outlook reserved field FullName
        /// </summary>
        public override string OutlookDisplayName
        {
            get
            {
                // Reads FullName, not Subject, so the base Subject-backed property is not used for
                // contacts.
                return GetString(FieldFullName);
            }

            set
            {
                // Writing this does not change DisplayName, which uses first and last name only.
                ErrorCheck.NotNull(value, "value");
                SetString(FieldFullName, value);
            }
        }

		#region Static methods
				
        /// <summary>
		/// Returns collection of standard field names for this entity.  These are fields exluding the user-defined customer fields
		/// that are available to every entity.
        /// </summary>
		/// <returns>collection of standard fields</returns>
		public static new IList<string> GetStandardFieldNames()
		{
			// return the full list.
			return OLContactStandardFieldNames;
		}

		/// <summary>
		/// Returns collection of field names needed for OutlookProcessor to work
		/// </summary>
		/// <returns>list of needed fields</returns>
		public static IList<string> GetMinFieldNames()
		{
			// return the full list.
			return OLContactBasicFieldNames;
		}
		#endregion
	}
}
