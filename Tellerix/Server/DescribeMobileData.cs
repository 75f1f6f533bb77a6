using System.Collections.Generic;
using Tellerix.Server.Partner;
using Tellerix.Util.Common;
using Tellerix.Configuration.Server;

namespace Tellerix.Server
{
    /// <summary>
    /// Contains the data required by the client for doing object sync
    /// </summary>
    public class DescribeMobileData
    {
        /// <summary>
        /// Stays null when the server result carries no emailSyncSettings element, so callers must
        /// check before use.
        /// </summary>
        private readonly IEmailClientConfiguration clientConfiguration;
        /// <summary>
        /// Stays null when the result has no mobileSObject elements; an empty list means elements
        /// were present but none carried an sobject.
        /// </summary>
        private readonly IList<SObjectMetadata> describeSObjectMetadata;

        internal DescribeMobileData(DescribeMobileResult describeMobileResult)
        {
            ErrorCheck.NotNull(describeMobileResult, "describeMobileResult");
           
            /*
             <xs:element name="DescribeMobileResult" type="tns:DescribeMobileResult"/>

             <xs:complexType name="DescribeMobileResult">
               <xs:sequence>
                 <xs:element name="emailSyncSettings" type="tns:EmailSyncSettings" minOccurs="0" maxOccurs="1"/>
                 <xs:element name="mobileSObject" type="tns:DescribeMobileSObject" minOccurs="0" maxOccurs="unbounded"/>
               </xs:sequence>
             </xs:complexType>
            
             <xs:complexType name="DescribeMobileSObject">
               <xs:sequence>
                <xs:element name="sobject" type="xs:anyType" minOccurs="0" maxOccurs="unbounded"/>
               </xs:sequence>
             </xs:complexType>
            
             <xs:complexType name="EmailSyncSettings">
               <xs:sequence>
                <xs:element name="entity" type="tns:EmailSyncEntity"  minOccurs="0" maxOccurs="unbounded"/>
               </xs:sequence>
             </xs:complexType>
            */

            if (describeMobileResult.emailSyncSettings != null)
            {
                this.clientConfiguration = new EmailClientConfiguration(describeMobileResult.emailSyncSettings);   
            }

            // Both schema elements are optional (minOccurs 0), so each is handled independently
            // and either may be absent.
            if (describeMobileResult.mobileSObject != null)
            {
                this.describeSObjectMetadata = new List<SObjectMetadata>();
                foreach (var entity in describeMobileResult.mobileSObject)
                {
                    // Null entries and entries without sobject content are skipped rather than
                    // producing empty metadata objects.
                    if (entity != null && entity.sobject != null)
                    {
                        this.describeSObjectMetadata.Add(new SObjectMetadata(entity.sobject));
                    }
                }
            }
        }

        /// <summary>
        /// Takes the given instances as they are, without null checks; either argument may be null,
        /// matching the other constructor's absent cases.
        /// </summary>
        internal DescribeMobileData(IEmailClientConfiguration emailClientConfig, IList<SObjectMetadata> sobjectMetaData)
        {
            this.clientConfiguration = emailClientConfig;
            this.describeSObjectMetadata = sobjectMetaData;
        }

        /// <summary>
        /// Gets the Tellerix Server SObject Metadata required for mobile sync.
        /// </summary>
        ///<remarks>
        /// Please see the mobile sync documentation for details on 
        /// object hierarchy of SObjectMetaData class.
        /// </remarks>
        public IList<SObjectMetadata> SObjectMetadata
        {
            get
            {
                return this.describeSObjectMetadata;
            }
        }


        /// <summary>
        /// Gets the client configuration fetched from the server.
        /// </summary>
        public IEmailClientConfiguration ClientConfiguration
        {
            get
            {
                return this.clientConfiguration;
            }
        }
    }
}
