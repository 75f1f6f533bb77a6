namespace Tellerix.AddinCommon
{
    using Tellerix.Util.Common;

    /// <summary>
    /// Describes a MAPI named property by its namespace guid, its property id and its type.
    /// </summary>
    public class OutlookProperty
    {
        #region Readonly instance fields

        /// <summary>
        /// Stored as object so that either a numeric id or a string name can be passed through to
        /// the named-property lookup.
        /// </summary>
        private readonly object propId;

        /// <summary>
        /// The type is OR-ed into the resolved property tag, so its value must sit in the low bits
        /// of the tag.
        /// </summary>
        private readonly MapiPropertyType propType;

        private readonly string namespaceId;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="OutlookProperty"/> class.
        /// </summary>
        /// <param name="namespaceId">name space id.</param>
        /// <param name="propId">property id.</param>
        /// <param name="propType">property type.</param>
        public OutlookProperty(string namespaceId, object propId, MapiPropertyType propType)
        {
            // The namespace must be non-empty and the id non-null, because both are passed
            // unchanged to GetIDsFromNames when the property is written.
            ErrorCheck.NotEmpty(namespaceId, "namespaceId");
            ErrorCheck.NotNull(propId, "propId");

            this.namespaceId = namespaceId;
            this.propId = propId;
            this.propType = propType;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the mapi namespace id.
        /// </summary>
        /// <value>The mapi namespace id.</value>
        public string MapiNamespaceId
        {
            get { return namespaceId; }
        }

        /// <summary>
        /// Gets the property id.
        /// </summary>
        /// <value>The property id.</value>
        public object PropertyId
        {
            get { return propId; }
        }

        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        /// <value>The type of the property.</value>
        public MapiPropertyType PropertyType
        {
            get { return propType; }
        }
        #endregion
    }
}
