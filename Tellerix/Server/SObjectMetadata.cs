/*
 * Builds a read-only snapshot of one object type from a DescribeSObjectResult. The constructor
 * folds the result's boolean flags into a single SObjectProperties bit set, copies the text
 * values, turns the name into a TellerixEntityType, and indexes the fields by name. Every backing
 * field is readonly and set only in the constructor, so the getters return the values captured at
 * that point. UrlNew is the exception: it parses the stored string into a new Uri on each call.
 */
using System;
using System.Collections.Generic;

using Tellerix.Server.Partner;
using ErrorCheck = Tellerix.Util.Common.ErrorCheck;
using ReadOnlyDictionary = Tellerix.Util.Common.ReadOnlyDictionary<string, Tellerix.Server.FieldMetadata>;

namespace Tellerix.Server
{
    /// <summary>Metadata for any Salesforce.com object type</summary>
    public class SObjectMetadata
    {
        /// <summary>
        /// ErrorCheck rejects a null result before anything is read from it. The four flags
        /// listviewable, lookupLayoutable, searchLayoutable and triggerable count only when their
        /// XmlSerializer *Specified companion is also true, that is, when the optional element was
        /// present in the response. For example, listviewable true with listviewableSpecified false
        /// leaves the Listviewable bit clear. Every other flag is read directly.
        /// </summary>
        internal SObjectMetadata(DescribeSObjectResult describeSObjectResult)
        {
            ErrorCheck.NotNull(describeSObjectResult, "describeSObjectResult");

            // Keep this in sync with web service .wsdl.

            properties =
                (describeSObjectResult.activateable ? SObjectProperties.Activateable : 0) |
                (describeSObjectResult.createable ? SObjectProperties.Createable : 0) |
                (describeSObjectResult.custom ? SObjectProperties.Custom : 0) |
                (describeSObjectResult.deletable ? SObjectProperties.Deleteable : 0) |
                (describeSObjectResult.deprecatedAndHidden ? SObjectProperties.Deprecated : 0) |
                (describeSObjectResult.layoutable ? SObjectProperties.Layoutable : 0) |
                ((describeSObjectResult.listviewable && describeSObjectResult.listviewableSpecified) ? SObjectProperties.Listviewable : 0) |
                ((describeSObjectResult.lookupLayoutable && describeSObjectResult.lookupLayoutableSpecified) ? SObjectProperties.LookupLayoutable : 0) |
                (describeSObjectResult.mergeable ? SObjectProperties.Mergeable : 0) |
                (describeSObjectResult.replicateable ? SObjectProperties.Replicateable : 0) |
                (describeSObjectResult.retrieveable ? SObjectProperties.Retrieveable : 0) |
                (describeSObjectResult.searchable ? SObjectProperties.Searchable : 0) |
                ((describeSObjectResult.searchLayoutable && describeSObjectResult.searchLayoutableSpecified) ? SObjectProperties.SearchLayoutable : 0) |
                ((describeSObjectResult.triggerable && describeSObjectResult.triggerableSpecified) ? SObjectProperties.Triggerable : 0) |
                (describeSObjectResult.undeletable ? SObjectProperties.Undeletable : 0) |
                (describeSObjectResult.updateable ? SObjectProperties.Updateable : 0) |
                (describeSObjectResult.queryable ? SObjectProperties.Queryable : 0);

            // These strings are stored as received, so any of them may be null if the response
            // omitted them.
            keyPrefix = describeSObjectResult.keyPrefix;
            label = describeSObjectResult.label;
            labelPlural = describeSObjectResult.labelPlural;
            // Converted to TellerixEntityType, the key TellerixSessionCache stores this metadata
            // under.
            this.name = TellerixEntityType.Create(describeSObjectResult.name);
            this.urlNew = describeSObjectResult.urlNew;

            // OrdinalIgnoreCase makes lookups by "Name" and "name" reach the same entry, and the
            // sorted map enumerates fields in case-insensitive ordinal order.
            IDictionary<string, FieldMetadata> fieldsMap = new SortedDictionary<string, FieldMetadata>(StringComparer.OrdinalIgnoreCase);
            // A null field array leaves the map empty instead of failing.
            if (describeSObjectResult.fields != null)
            {
                foreach (Field field in describeSObjectResult.fields)
                {
                    // The indexer overwrites instead of throwing, so two fields whose names differ
                    // only in case end up as one entry holding the later field.
                    fieldsMap[field.name] = new FieldMetadata(field);
                }
            }

            // Only the ReadOnlyDictionary wrapper is kept, and that wrapper is what Fields hands
            // out.
            this.fieldsMap = new ReadOnlyDictionary(fieldsMap);
        }

        /// <summary>Provides access to the various boolean properties of the Metadata object.</summary>
        public SObjectProperties Properties
        {
            get
            {
                return properties;
            }
        }

        public string KeyPrefix
        {
            get
            {
                return keyPrefix;
            }
        }

        public string Label
        {
            get
            {
                return label;
            }
        }
        
        public Uri UrlNew
        {
            get
            {
                // The stored string is parsed again on every call, so repeated reads return
                // distinct Uri instances.
                return new Uri(urlNew);
            }
        }

        public string LabelPlural
        {
            get
            {
                return labelPlural;
            }
        }
        
        public TellerixEntityType Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Keys follow the case-insensitive comparer chosen in the constructor.
        /// </summary>
        public IDictionary<string, FieldMetadata> Fields
        {
            get
            {
                return fieldsMap;
            }
        }

        /// <summary>
        /// Individual flags are tested with bitwise AND against SObjectProperties members.
        /// </summary>
        private readonly SObjectProperties properties;
        private readonly string keyPrefix;
        private readonly IDictionary<string, FieldMetadata> fieldsMap;
        private readonly string label;
        private readonly string urlNew;
        private readonly string labelPlural;
        private readonly TellerixEntityType name;
    }
}
