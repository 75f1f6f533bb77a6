namespace Tellerix.AddinCommon
{
    /// <summary>
    /// Values are MAPI property type codes, which form the low 16 bits of a MAPI property tag.
    /// </summary>
    public enum MapiPropertyType
    {
        /// <summary>
        /// CA1707 and CA1709 are suppressed on each member so that the underscored, uppercase MAPI
        /// names pass code analysis unchanged.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1707", Justification = "Keeping same names as in MAPI.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709", Justification = "Keeping same names as in MAPI.")]
        PT_UNSPECIFIED = 0,
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1707", Justification = "Keeping same names as in MAPI.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709", Justification = "Keeping same names as in MAPI.")]
        PT_BOOLEAN = 11,
        /// <summary>
        /// 0x1e is 30 in decimal, the code for an 8-bit (non-Unicode) string.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1707", Justification = "Keeping same names as in MAPI.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709", Justification = "Keeping same names as in MAPI.")]
        PT_STRING8 = 0x1e
    }
}
