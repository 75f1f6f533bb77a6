namespace Tellerix.Outlook
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Resources;
    using System.Xml.Serialization;
    using Tellerix.Common;
    using Tellerix.Localization;
    using Tellerix.Util.Common;

    /// <summary>
    /// Property data type values.
    /// </summary>
    [Serializable]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [XmlType(Namespace = "http://outlookProperties")]
    public enum PropertyDataType
    {
        /// <summary>
        /// Bool type
        /// </summary>
        PT_BOOLEAN = 0,

        /// <summary>
        /// String type
        /// </summary>
        PT_STRING,

        /// <summary>
        /// Binary type
        /// </summary>
        PT_BINARY,

        /// <summary>
        /// Long type
        /// </summary>
        PT_LONG,

        /// <summary>
        /// Sys Time Local type
        /// </summary>
        PT_SYSTIME_LOCAL,

        /// <summary>
        /// Sys Time UTC type
        /// </summary>
        PT_SYSTIME_UTC,

        /// <summary>
        /// Sys Time Date type
        /// </summary>
        PT_SYSTIME_DATE,

        /// <summary>
        /// Double type
        /// </summary>
        PT_DOUBLE,

        /// <summary>
        /// Int 8 type
        /// </summary>
        PT_I8,

        /// <summary>
        /// Int 2 type
        /// </summary>
        PT_I2,

        /// <summary>
        /// Multiple Value Unicode string type
        /// </summary>
        PT_MV_UNICODE
    }
}
