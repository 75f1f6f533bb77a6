/*
 * Exception for a failure on a named category in a named store, kept as an OLSessionException. The
 * two-name constructors build the message from a resource format and keep both names.
 * GetObjectData writes the names under fixed keys and the protected constructor reads them back
 * under the same keys. The message-only constructors leave both names null.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    using Tellerix.Util.Common;

    [Serializable]
    public class OLCategoryException : OLSessionException
    {
        /// <summary>
        /// Set only by the two-name constructors or by deserialization; read through CategoryName.
        /// </summary>
        private string categoryName;
        private string storeName;

        public OLCategoryException()
        {}

        public OLCategoryException(string message)
            : base(message)
        {}

        public OLCategoryException(string message, Exception innerException)
            : base(message, innerException)
        {}

        /// <summary>
        /// The category and store names fill the OLCategoryFailureMessageFormat resource, with an
        /// empty string as the first MessageFormat argument.
        /// </summary>
        public OLCategoryException(string categoryName, string storeName, Exception innerException)
            : base(
                    ExceptionMessageHelper.MessageFormat(
                            string.Empty, 
                            Properties.Resources.OLCategoryFailureMessageFormat, 
                            new object[] { categoryName, storeName }), 
                    innerException)
        {
            this.categoryName = categoryName;
            this.storeName = storeName;
        }
        
        /// <summary>
        /// Same message and fields as the constructor above, but with no inner exception.
        /// </summary>
        public OLCategoryException(string categoryName, string storeName)
            : base(
                    ExceptionMessageHelper.MessageFormat(    
                            string.Empty, 
                            Properties.Resources.OLCategoryFailureMessageFormat, 
                            new object[] { categoryName, storeName }))
        {
            this.categoryName = categoryName;
            this.storeName = storeName;
        }

        /// <summary>
        /// The keys "storeName" and "categoryName" must match those written in GetObjectData, or
        /// these lookups fail when the exception is deserialized.
        /// </summary>
        protected OLCategoryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.storeName = info.GetString("storeName");
            this.categoryName = info.GetString("categoryName");
        }

        public string CategoryName
        {
            get
            {
                return categoryName;
            }
        }

        public string StoreName
        {
            get
            {
                return storeName;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call comes first so the message and inner exception are written alongside
            // the two names.
            base.GetObjectData(info, context);
            info.AddValue("storeName", StoreName);
            info.AddValue("categoryName", CategoryName);
        }
    }
}
