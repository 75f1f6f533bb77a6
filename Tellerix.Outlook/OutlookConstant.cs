namespace Tellerix.Outlook
{
    /// <summary>
    /// MAPI property tags written directly on Outlook items.
    /// </summary>
    public static class OutlookConstant
    {
        /// <summary>
        /// PR_BODY (Unicode) of a contact.
        /// </summary>
        public const int olContactBody = 0x1000001F;
    }
}
