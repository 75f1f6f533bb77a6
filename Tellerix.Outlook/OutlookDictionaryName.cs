/*
 * These are const strings, so each value is compiled into every assembly that uses it. A changed
 * value reaches a caller only after that caller is rebuilt.
 */
namespace Tellerix.Outlook
{
    /// <summary>
    /// Upper-case field names of contact properties that are written through their own RDO
    /// property rather than through the property table.
    /// </summary>
    public static class OutlookDictionaryName
    {
        /// <summary>
        /// Each value is its member name in capitals with nothing between words. A comparison with
        /// == is case-sensitive, so a field name in mixed case matches none of these.
        /// </summary>
        public const string AssistantTelephoneNumber = "ASSISTANTTELEPHONENUMBER";
        public const string Business2TelephoneNumber = "BUSINESS2TELEPHONENUMBER";
        public const string BusinessFaxNumber = "BUSINESSFAXNUMBER";
        public const string BusinessTelephoneNumber = "BUSINESSTELEPHONENUMBER";
        public const string CallbackTelephoneNumber = "CALLBACKTELEPHONENUMBER";
        public const string CarTelephoneNumber = "CARTELEPHONENUMBER";
        public const string CompanyMainTelephoneNumber = "COMPANYMAINTELEPHONENUMBER";
        /// <summary>
        /// This is the only e-mail entry; the other sixteen are telephone and fax numbers.
        /// </summary>
        public const string Email1Address = "EMAIL1ADDRESS";
        public const string Home2TelephoneNumber = "HOME2TELEPHONENUMBER";
        public const string HomeFaxNumber = "HOMEFAXNUMBER";
        public const string HomeTelephoneNumber = "HOMETELEPHONENUMBER";
        public const string MobileTelephoneNumber = "MOBILETELEPHONENUMBER";
        public const string OtherFaxNumber = "OTHERFAXNUMBER";
        public const string OtherTelephoneNumber = "OTHERTELEPHONENUMBER";
        public const string PrimaryTelephoneNumber = "PRIMARYTELEPHONENUMBER";
        public const string RadioTelephoneNumber = "RADIOTELEPHONENUMBER";
        public const string TTYTDDTelephoneNumber = "TTYTDDTELEPHONENUMBER";
    }
}
