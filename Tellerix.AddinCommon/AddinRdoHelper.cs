namespace Tellerix.AddinCommon
{
    using System;
    using System.Reflection;
    using Microsoft.Office.Interop.Outlook;
    using Tellerix.Outlook;
    using Tellerix.Util.Common;

    /// <summary>
    /// This is used for storing constants and creating instances of objects.
    /// </summary>
    public class AddinRdoHelper
    {
        /// <summary>
        /// Program ID for Redemption RDOSession.
        /// </summary>
        public const string RDOSessionProgId = "SolmeVan.RDOSession";

        /// <summary>
        /// Redemption SafeMailItem ProgId
        /// </summary>
        public const string RedemptionSafeMailItemType = "SolmeVan.SafeMailItem";

        /// <summary>
        /// Redemption MapiUtils ProgId
        /// </summary>
        public const string MAPIUtilsProgId = "SolmeVan.MAPIUtils";

        /// <summary>
        /// Microsoft MAPI Namespace guid for mail header
        /// </summary>
        public const string MapiNamespaceIdForMailHeader = "{00020386-0000-0000-C000-000000000046}";

        /// <summary>
        /// Microsoft MAPI Namespace guid for mail named properties
        /// </summary>
        public const string MapiNamespaceIdForMailNamedProperties = "{00062008-0000-0000-C000-000000000046}";

        /// <summary>
        /// Creates an instance declaratively
        /// </summary>
        /// <param name="type">Type String</param>
        /// <returns>Object Instance</returns>
        public static object CreateInstance(string type)
        {
            // Only the three known ProgIds are handled. Any other string returns null, and callers
            // that cast with "as" would then fail on first use.
            switch (type)
            {
                case RedemptionSafeMailItemType:
                    return RedemptionLoader.CreateSafeMailItem();
                case MAPIUtilsProgId:
                    return RedemptionLoader.CreateMapiUtils();
                case RDOSessionProgId:
                    return RedemptionLoader.CreateRdoSession();

                default:
                    return null;
            } ////end switch
        }

        /// <summary>
        /// Sets properties in Exchange via Redemption.
        /// </summary>
        /// <param name="item">The mail item to set the properties.</param>
        /// <param name="properties">The property IDs and types.</param>
        /// <param name="values">The properties values.</param>
        public static void AddPropertyValue(object item, System.Collections.Generic.IList<OutlookProperty> properties, System.Collections.Generic.IList<object> values)
        {
            ErrorCheck.NotNull(item, "item");
            ErrorCheck.NotEmpty(properties, "properties");
            ErrorCheck.NotEmpty(values, "values");
            // Properties and values are matched by index, so the two lists must have the same
            // length and the same order.
            ErrorCheck.Assert(properties.Count == values.Count, "Mismatch between identifier list and value list");

            MailItemWrapper wrapper = new MailItemWrapper(item);

            // MAPI property identifiers may be dynamically mapped
            int key;
            int i = 0;
            foreach (OutlookProperty property in properties)
            {
                // Named-property ids are resolved for each store at run time, so a tag cannot be
                // hard-coded.
                key = wrapper.GetIDsFromNames(property.MapiNamespaceId, property.PropertyId);

                // The key needs to have the type of the property added to it.
                key |= (int)property.PropertyType;
                wrapper.SetFields(key, values[i]);
                i++;
            }
        }

        #region Private Classes

        /// <summary>
        /// Wrapper class for the Redemption Mail item
        /// </summary>
        private class MailItemWrapper
        {
            /// <summary>
            /// MailItem object
            /// </summary>
            private readonly object mailItem;

            /// <summary>
            /// Method Info object instance for obtaining IDs from name
            /// </summary>
            private MethodInfo getIdsFromNamesMethod;

            /// <summary>
            /// Method Info object instance for setting fields
            /// </summary>
            private MethodInfo setFieldsMethod;

            /// <summary>
            /// Initializes a new instance of the <see cref="MailItemWrapper"/> class.
            /// Determines the type of the RDO mail message and instantiates the mail item field.
            /// </summary>
            /// <param name="mailItem">A RDO mail message.</param>
            public MailItemWrapper(object mailItem)
            {
                ErrorCheck.NotNull(mailItem, "mailItem");
                Type type = null;

                // Outlook items are wrapped in a SafeMailItem. RDO mails are used directly, and
                // any other type is rejected.
                if (mailItem is MailItem)
                {
                    SolmeVan.ISafeMailItem safeMailItem = AddinRdoHelper.CreateInstance(AddinRdoHelper.RedemptionSafeMailItemType) as SolmeVan.ISafeMailItem;
                    safeMailItem.Item = mailItem;
                    this.mailItem = safeMailItem;

                    type = typeof(SolmeVan.ISafeMailItem);
                }
                else if (mailItem is SolmeVan.IRDOMail)
                {
                    this.mailItem = mailItem;
                    type = typeof(SolmeVan.IRDOMail);
                }
                else
                {
                    throw new ArgumentException("MailItem is of incorrect type");
                }

                GetMethodInfos(type);
            }

            public int GetIDsFromNames(string guid, object id)
            {
                // Reflection is used so that the same calls work on either interface, and the
                // result is unboxed as int.
                return (int)this.getIdsFromNamesMethod.Invoke(this.mailItem, new object[] { guid, id });
            }

            public void SetFields(object propTag, object value)
            {
                this.setFieldsMethod.Invoke(this.mailItem, new object[] { propTag, value });
            }

            private void GetMethodInfos(Type type)
            {
                ErrorCheck.NotNull(type, "type");

                // Get references to the methods we're going to use
                this.getIdsFromNamesMethod = type.GetMethod("GetIDsFromNames");
                ErrorCheck.NotNull(this.getIdsFromNamesMethod, "The given object does not implement GetIDsFromNames()");

                // set_Fields is the setter of the indexed Fields property.
                this.setFieldsMethod = type.GetMethod("set_Fields");
                ErrorCheck.NotNull(this.getIdsFromNamesMethod, "The given object does not implement set_Fields()");
            }
        }
        #endregion
    }
}
