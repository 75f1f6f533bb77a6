namespace Tellerix.Outlook

{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Xml;
    using Tellerix.Util.Common;

    /// <summary>
    /// Container class modeling the syncOLCategories
    /// element as defined in sObOManager.xsd
    /// </summary>
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "CategoryList.xsd")]
    [XmlRootAttribute(Namespace = "CategoryList.xsd", IsNullable = false)]
    [DebuggerStepThroughAttribute]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Need to keep name same as Auto Generated Code.")]
    public class categories
    {
        #region constants

        /// <summary>
        /// Namespace of category element
        /// </summary>
        private const string CategoriesNamespace = "CategoryList.xsd";

        #endregion

        #region static fields

        /// <summary>
        /// Stores Xml dec by which we start all our categories xml
        /// </summary>
        private static readonly string XmlDeclaration = @"<?xml version=""1.0""?>";

        /// <summary>
        /// Serializer built with attribute overrides, created once and reused
        /// </summary>
        private static XmlSerializer overrideSerializer;

        #endregion

        #region fields

        /// <summary>
        /// array of categories
        /// </summary>
        [XmlElementAttribute("category", Form = XmlSchemaForm.Unqualified)]
        public categoriesCategory[] category;

        /// <summary>
        /// Default category name
        /// </summary>
        [XmlAttributeAttribute]
        public string @default;

        /// <summary>
        /// Last known session id recording categories in this file
        /// </summary>
        [XmlAttributeAttribute]
        public int lastSavedSession;

        /// <summary>
        /// Last save time to categories file by this machine
        /// </summary>
        [XmlAttributeAttribute]
        public DateTime lastSavedTime;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the main item
        /// </summary>
        [XmlIgnore]
        public SolmeVan.IRDOMail ParentItem { get; set; }

        #endregion

        #region public Methods
        
        /// <summary>
        /// Deserializes xml into categories object
        /// </summary>
        /// <param name="xml">contents to deserialize</param>
        /// <returns>Categories object constructed from xml or NULL
        /// if the xml cannot be deserialized into Categories.</returns>
        public static categories Deserialize(string xml)
        {
            ErrorCheck.NotEmpty(xml, "xml");
            
            categories categoriesObject = DeserializeImpl(xml, true);

            if (categoriesObject == null || categoriesObject.category == null)
            {
                // Hack for testing. Serialization doesn't work if it is done
                // through VSTesting. This is how VSTesting loads namespace for object
                // when attribute is used. Namespace is coming as #TestProjectName#.

                // It does work if namespace is CategoryList.xsd which we do during
                // deserialization in case namespace is not found.
                if (xml.IndexOf("<category", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return categoriesObject;
                }

                categoriesObject = DeserializeImpl(xml, false);
                if (categoriesObject == null || categoriesObject.category == null)
                {
                    return null;
                }
            }

            return categoriesObject;
        }

        /// <summary>
        /// Serializes categories object to xml
        /// </summary>
        /// <param name="categories">Object to serialize</param>
        /// <returns>Serialized xml</returns>
        public static string Serialize(categories categories)
        {
            ErrorCheck.NotNull(categories, "categories");

            StringBuilder builder = new StringBuilder();

            using (StringWriter writer = new StringWriter(builder))
            {
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings()
                {
                    Indent = true,
                    Encoding = System.Text.Encoding.UTF8,
                    NamespaceHandling = NamespaceHandling.OmitDuplicates, 
                    OmitXmlDeclaration = true
                };
                using (XmlWriter xmlWriter = XmlWriter.Create(writer, xmlWriterSettings))
                {
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add(string.Empty, CategoriesNamespace);
                    XmlSerializer xmlSerializer = GetXmlSerializer(true);

                    xmlSerializer.Serialize(xmlWriter, categories, ns);
                    builder.Insert(0, XmlDeclaration + System.Environment.NewLine);

                    return builder.ToString();
                }
            }
        }

        /// <summary>
        /// Serializes Categories object to xml
        /// </summary>
        /// <returns>Serialized xml</returns>
        public string Serialize()
        {
            return Serialize(this);
        }

        /// <summary>
        /// Add a category to the existing category array
        /// </summary>
        /// <param name="categoryToAdd">Category to Add</param>
        public void AddCategory(categoriesCategory categoryToAdd)
        {
            if (category == null)
            {
                category = new categoriesCategory[] { categoryToAdd };
            }
            else
            {
                Array.Resize<categoriesCategory>(ref category, category.Length + 1);
                category[category.Length - 1] = categoryToAdd;
            }
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Does actual deserialization
        /// </summary>
        /// <param name="xml">string from which to deserialize</param>
        /// <param name="overrideNamespace">overrides namespace based on a
        /// flag value.</param>
        /// <returns>returns null if xml is not a valid xml or cannot be
        /// deserialized</returns>
        private static categories DeserializeImpl(string xml, bool overrideNamespace)
        {
            using (StringReader reader = new StringReader(xml))
            {
                using (XmlTextReader xmlReader = new XmlTextReader(reader))
                {
                    XmlSerializer ser = GetXmlSerializer(overrideNamespace);

                    categories categoriesObject = null;
                    try
                    {
                        categoriesObject = ser.Deserialize(xmlReader) as categories;
                    }
                    catch (Exception)
                    {
                        // Xml that is invalid or cannot be deserialized
                        // into categories yields null.
                        categoriesObject = null;
                    }

                    return categoriesObject;
                }
            }
        }

        /// <summary>
        /// Create Serializer to be used to serialize and deserialize
        /// </summary>
        /// <param name="overrideNamespace">overrides namespace based on a
        /// flag value.</param>
        /// <returns>Xml serializer for Categories</returns>
        private static XmlSerializer GetXmlSerializer(bool overrideNamespace)
        {
            if (overrideNamespace)
            {
                XmlSerializer cachedSerializer = overrideSerializer;
                if (cachedSerializer != null)
                {
                    return cachedSerializer;
                }

                XmlElementAttribute elementAttribute =
                    new XmlElementAttribute()
                    {
                        ElementName = categoriesCategory.ElementName,
                        Namespace = CategoriesNamespace,
                        Type = typeof(categoriesCategory)
                    };

                XmlAttributes attributes = new XmlAttributes();
                attributes.XmlElements.Add(elementAttribute);

                XmlAttributeOverrides overrides = new XmlAttributeOverrides();
                overrides.Add(typeof(categories), "category", attributes);

                // Hack for testing. Serialization doesn't work if it is done
                // through VSTesting. This is how VSTesting loads namespace for object
                // when attribute is used. Namespace is coming as #TestProjectName#.

                // It does work if namespace is CategoryList.xsd and no other attribute
                // overrides used.
                overrideSerializer = new XmlSerializer(typeof(categories), overrides);
                return overrideSerializer;
            }
            return new XmlSerializer(typeof(categories), CategoriesNamespace);
        }
        #endregion
    }

    /// <summary>
    /// Container class modeling the syncOLCategories.syncOLCategory
    /// element as defined in sObOManager.xsd
    /// </summary>
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "CategoryList.xsd")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Need to keep name same as Auto Generated Code.")]
    public class categoriesCategory
    {
        #region constants
        
        /// <summary>
        /// Xml Element name corresponding to OLCategory
        /// </summary>
        public const string ElementName = "category";

        /// <summary>
        /// Minimum color
        /// </summary>
        private const int MinColorValue = 0;

        /// <summary>
        /// Maximum color
        /// </summary>
        private const int MaxColorValue = 24;

        /// <summary>
        /// Default Color
        /// </summary>
        private const int DefaultColorValue = -1;

        /// <summary>
        /// Minimum keyboard-shortcut
        /// </summary>
        private const int MinKeyboardShortCutKey = 1;

        /// <summary>
        /// Maximum Keyboard-shortcut
        /// </summary>
        private const int MaxKeyboardShortCutKey = 11;
        
        /// <summary>
        /// Default keyboard-shortcut
        /// </summary>
        private const int DefaultKeyboardShortCutKey = 0;
        #endregion

        #region fields
        
        /// <summary>
        /// Category Name
        /// </summary>
        [XmlAttributeAttribute]
        public string name;

        /// <summary>
        /// Color enum value
        /// </summary> 
        [XmlAttributeAttribute]
        public int color;

        /// <summary>
        /// Keyboard-Shortcut key
        /// </summary>
        [XmlAttributeAttribute]
        public uint keyboardShortcut;

        /// <summary>
        /// No. of times this category was used
        /// </summary>
        [XmlAttributeAttribute]
        public uint usageCount;

        /// <summary>
        /// Indicates whether the UsageCount Attribute 
        /// has been specifed
        /// </summary>
        [XmlIgnore]
        public bool usageCountSpecified;

        /// <summary>
        ///  Last time this category was used in Notes
        /// </summary>
        [XmlAttributeAttribute]
        public DateTime lastTimeUsedNotes;

        /// <summary>
        /// Indicates whether the LastTimeUsedNotes 
        /// has been specifed
        /// </summary>
        [XmlIgnore]
        public bool lastTimeUsedNotesSpecified;

        /// <summary>
        /// Last time this category was used in Journal
        /// </summary>
        [XmlAttributeAttribute]
        public DateTime lastTimeUsedJournal;

        /// <summary>
        /// Indicates whether the lastTimeUsedJournal 
        /// has been specifed
        /// </summary>
        [XmlIgnore]
        public bool lastTimeUsedJournalSpecified;

        /// <summary>
        /// Last time this category was used in Contacts
        /// </summary>
        [XmlAttributeAttribute]
        public DateTime lastTimeUsedContacts;

        /// <summary>
        /// Indicates whether the lastTimeUsedContacts 
        /// has been specifed
        /// </summary>
        [XmlIgnore]
        public bool lastTimeUsedContactsSpecified;

        /// <summary>
        /// Last time this category was used in Tasks
        /// </summary>
        [XmlAttributeAttribute]
        public DateTime lastTimeUsedTasks;

        /// <summary>
        /// Indicates whether the lastTimeUsedTasks 
        /// has been specifed
        /// </summary>
        [XmlIgnore]
        public bool lastTimeUsedTasksSpecified;

        /// <summary>
        /// Last time this category was used in Calendar
        /// </summary>
        [XmlAttributeAttribute]
        public DateTime lastTimeUsedCalendar;

        /// <summary>
        /// Indicates whether the LastTimeUsedCalendar 
        /// has been specifed
        /// </summary>
        [XmlIgnore]
        public bool lastTimeUsedCalendarSpecified;

        /// <summary>
        /// Last time this category was used in Inbox
        /// </summary>
        [XmlAttributeAttribute]
        public DateTime lastTimeUsedMail;

        /// <summary>
        /// Indicates whether the lastTimeUsedMail 
        /// has been specifed
        /// </summary>
        [XmlIgnore]
        public bool lastTimeUsedMailSpecified;
        
        /// <summary>
        /// Last time this category was used by
        /// the Outlook Agent
        /// </summary>
        [XmlAttributeAttribute]
        public DateTime lastTimeUsed;

        /// <summary>
        /// ID of the last session that used this Category
        /// </summary>
        [XmlAttributeAttribute]
        public int lastSessionUsed;

        /// <summary>
        /// Provides unique identification of categories.
        /// </summary>
        [XmlAttributeAttribute]
        public string guid;

        /// <summary>
        /// Check if category should be renamed before first usage or not.
        /// </summary>
        [XmlAttributeAttribute]
        public int renameOnFirstUse;

        /// <summary>
        /// Indicates whether renameOnFirstUse attribute 
        /// has been specifed
        /// </summary>
        [XmlIgnore]
        public bool renameOnFirstUseSpecified;

        #endregion

        #region constructors
        #region categoriesCategory
        /// <summary>
        /// Initializes a new instance of the categoriesCategory class.
        /// </summary>
        public categoriesCategory()
        {
        }
        #endregion

        #region categoriesCategory
        /// <summary>
        /// Initializes a new instance of the categoriesCategory class.
        /// </summary>
        /// <param name="categoryName">Name of the category</param>
        /// <param name="color">Category color</param>
        /// <param name="shortCutKey">Category keyboard shortcut key</param>
        public categoriesCategory(string categoryName, SolmeVan.rdoCategoryColor color, object shortCutKey)
            : this(categoryName, GetRawCategoryColorIntFromEnum(color), shortCutKey)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the categoriesCategory class.
        /// </summary>
        /// <param name="categoryName">Name of the category</param>
        /// <param name="color">Category color</param>
        /// <param name="shortCutKey">Category keyboard shortcut key</param>
        public categoriesCategory(string categoryName, Microsoft.Office.Interop.Outlook.OlCategoryColor color, object shortCutKey)
            : this(categoryName, GetRawCategoryColorIntFromEnum(color), shortCutKey)
        {
        }
        #endregion

        #region categoriesCategory

        /// <summary>
        /// Initializes a new instance of the categoriesCategory class.
        /// </summary>
        /// <param name="categoryName">Name of the category</param>
        /// <param name="color">Category color</param>
        /// <param name="shortCutKey">Category keyboard shortcut key</param>
        public categoriesCategory(string categoryName, object color, object shortCutKey)
        {
            ErrorCheck.NotEmpty(categoryName, "categoryName");

            if (color is SolmeVan.rdoCategoryColor || color is Microsoft.Office.Interop.Outlook.OlCategoryColor)
            {
                color = GetRawCategoryColorIntFromEnum(color);
            }

            int colorOfCategory = GetColorInValidRange(color);
            int keyboardShortcut = GetShortcutKeyInValidRange(shortCutKey);

            this.color = colorOfCategory;
            this.keyboardShortcut = (uint)keyboardShortcut;
            name = categoryName;
            guid = Guid.NewGuid().ToString("B"); ;
            usageCount = 0;
            usageCountSpecified = true;
            lastTimeUsed = DateTime.UtcNow;
            lastSessionUsed = 0;
            renameOnFirstUse = 0;
            renameOnFirstUseSpecified = true;
        }
        #endregion

        #endregion

        #region static Methods
        #region GetRawCategoryColorIntFromEnum
        /// <summary>
        /// converts color from slk enum  or a valid value into
        /// a value that is stored in category object
        /// </summary>
        /// <param name="color">
        /// a valid enum value of interop or a value
        /// to be converted</param>
        /// <returns>valid color value</returns>
        public static int GetRawCategoryColorIntFromEnum(object color)
        {
            if (color == null || color == Type.Missing)
            {
                return DefaultColorValue;
            }

            if (!(color is SolmeVan.rdoCategoryColor || color is Microsoft.Office.Interop.Outlook.OlCategoryColor))
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Color of type {0} is not supported.", color.GetType().FullName));
            }

            // Reason: Outlook's category color provides 25 colors, number 0 to 24, with 24 corresponding to none.
            // To align our color number with outlook, we do minus 1 to comparision with system shipped 25 colors.
            // e.g: By ignoring returning raw enum value as color, we make blue refer to 1.
            return GetColorInValidRange((int)color - 1);
        }
        #endregion

        #region GetColor
        /// <summary>
        /// Gets color enum of appropriate type from color value 
        /// stored in category
        /// </summary>
        /// <typeparam name="T">type to which color should be
        /// converted.</typeparam>
        /// <returns>value converted into T</returns>
        public T GetColor<T>()
        {
            int colorValue = color;

            if (!Enum.IsDefined(typeof(T), color + 1))
            {
                // None is valid color, rest of the color looses its values 
                // and default red color.
                colorValue = DefaultColorValue;
            }

            colorValue = (colorValue == DefaultColorValue) ? colorValue : colorValue + 1; 

            return (T)Enum.ToObject(typeof(T), colorValue);
        }
        #endregion

        #region SetColor
        /// <summary>
        /// Sets color to a valid value or to default value
        /// </summary>
        /// <param name="color">
        /// a valid enum value of interop or a value
        /// to be converted</param>
        public void SetColor(object color)
        {
            this.color = GetRawCategoryColorIntFromEnum(color);
        }
        #endregion
        #endregion

        #region object overrides
        /// <summary>
        /// Returns a string that represents this category.
        /// </summary>
        /// <returns>
        /// name, id, color and keyboard shortcut of the category.
        /// </returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "name: [{0}] id: [{1}] color: [{2}] keyboardShortcut: [{3}]", name, guid, color, keyboardShortcut);
        }
        #endregion
        #region private Methods
        #region GetColorInValidRange
        /// <summary>
        /// Returns color in valid range
        /// </summary>
        /// <param name="color">Color enum</param>
        /// <returns>Color enum if it is already in valid range else the default color</returns>
        private static int GetColorInValidRange(object color)
        {
            int colorInt;
            try
            {
                colorInt = (int)color;
            }
            catch (Exception)
            {
                colorInt = DefaultColorValue;
            }

            if (colorInt < MinColorValue || colorInt > MaxColorValue)
            {
                colorInt = DefaultColorValue;
            }
            return colorInt;
        }
        #endregion

        #region GetShortcutKeyInValidRange
        /// <summary>
        /// Get valid keyboard shortcut key
        /// </summary>
        /// <param name="shortCutKey">keyboard shortcut key</param>
        /// <returns>valid keyboard shortcut key</returns>
        private static int GetShortcutKeyInValidRange(object shortCutKey)
        {
            int result;
            try
            {
                result = (int)shortCutKey;
            }
            catch (Exception)
            {
                result = DefaultKeyboardShortCutKey;
            }

            if (result < MinKeyboardShortCutKey || result > MaxKeyboardShortCutKey)
            {
                result = DefaultKeyboardShortCutKey;
            }
            return result;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Defines a wrapper of CategoryList.category element.
    /// </summary>
    public class CategoryWrapper
    {
        /// <summary>
        /// Gets or sets name of category.
        /// Maps to name attribute in CategoryList.category element.
        /// </summary>
        public string Name { get; set; }      

        /// <summary>
        /// Gets or sets guid of category.
        /// Maps to guid attribute in CategoryList.category element.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets color of category.
        /// Maps to color attribute in CategoryList.category element.
        /// </summary>
        public object Color { get; set; }

        /// <summary>
        /// Gets or sets keyboard shortcut of category.
        /// Maps to keyboardShortcut attribute in CategoryList.category element.
        /// </summary>
        public object KeyboardShortcut { get; set; }
    }
}
