using Tellerix.Util.Common;

namespace Tellerix.Server
{
    /// <summary>
    /// An object based represesntation of AssociationQueueItem object in Tellerix Server.
    /// </summary>
    public class TellerixAssociationQueueItem : TellerixRecord
    {
        /// <summary>
        /// AssociationQueueItem.OwnerId 
        /// </summary>
        public const string FieldOwner = "OwnerId";

        /// <summary>
        /// AssociationQueueItem.ParentID
        /// </summary>
        public const string FieldParent = "ParentId";
        
        /// <summary>
        /// AssociationQueuItem.FieldAssociationData
        /// </summary>
        public const string FieldAssociationData = "AssociationData";

        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixAssociationQueueItem"/> class.
        /// </summary>
        public TellerixAssociationQueueItem()
            : base(TellerixEntityType.AssociationQueueItem)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixAssociationQueueItem"/> class.
        /// </summary>
        public TellerixAssociationQueueItem(TellerixRecordId id)
            : base(id, TellerixEntityType.AssociationQueueItem)
        {
        }

        #region Properties

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        /// <value>The owner.</value>
        public TellerixRecordId Owner
        {
            get
            {
                return this.GetFieldAsTellerixRecordId(FieldOwner);
            }

            set
            {
                // Setting null marks the field for removal instead of storing null;
                // SetFieldAsTellerixRecordId would reject a null value.
                if (value == null)
                {
                    this.SetFieldToBeRemoved(FieldOwner);
                }
                else
                {
                    this.SetFieldAsTellerixRecordId(FieldOwner, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        ///<value>The  parent.</value>
        public TellerixRecordId Parent
        {
            get
            {
                return this.GetFieldAsTellerixRecordId(FieldParent);
            }

            set
            {
                // Same null handling as Owner: null removes ParentId.
                if (value == null)
                {
                    this.SetFieldToBeRemoved(FieldParent);
                }
                else
                {
                    this.SetFieldAsTellerixRecordId(FieldParent, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the associationData.
        /// </summary>
        ///<value>The  associationData.</value>
        public string AssociationData
        {
            get
            {
                return this.GetString(FieldAssociationData);
            }

            set
            {
                // Null removes the field. An empty or whitespace string is also removed, by the
                // trimming in TellerixRecord.SetFieldValueCore.
                if (value == null)
                {
                    this.SetFieldToBeRemoved(FieldAssociationData);
                }
                else
                {
                    this.SetString(FieldAssociationData, value);
                }
            }
        }
        #endregion
    }
}
