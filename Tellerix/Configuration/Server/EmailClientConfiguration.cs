/*
 * Holds the e-mail client settings as XML-serializable properties and exposes them through
 * IEmailClientConfiguration. The parameterless constructor serves XmlSerializer. The internal
 * constructor copies a DescribeEmailSyncSettings object field by field and turns its nested arrays
 * into this namespace's types. The interface's list properties hand out those arrays directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Tellerix.Common.Configuration;
using Tellerix.Server.Partner;

namespace Tellerix.Configuration.Server
{
    /// <summary>
    /// The e-mail client settings the server describes; also the root element of the e-mail client
    /// settings file (see EmailClientConfigXmlPersistence). Lower-case names follow that file.
    /// </summary>
    [XmlType(Namespace = "http://emailSyncConfig")]
    [XmlRoot("emailClientConfiguration", Namespace = "http://emailSyncConfig", IsNullable = false)]
    public class EmailClientConfiguration : IEmailClientConfiguration
    {
        /// <summary>
        /// Needed by XmlSerializer, which creates the object empty and then sets each property from
        /// the file.
        /// </summary>
        public EmailClientConfiguration()
        {
        }

        internal EmailClientConfiguration(DescribeEmailSyncSettings settings)
        {
            addCase = settings.addCase;
            addEmail = settings.addEmail;
            addEmailAttachment = settings.addEmailAttachment;
            // Here the names on the two sides differ: the forwarding address comes from the
            // server's logActivityEmailAddress, and recurringEvents fills syncRecurringEvents.
            addEmailForwardingAddress = settings.logActivityEmailAddress;
            attachmentSizeLimit = settings.attachmentSizeLimit;
            clientVersionNumber = settings.clientVersionNumber;
            personAccountRecordTypeId = settings.personAccountRecordTypeId;
            sidePanel = settings.sidePanel;
            syncRecurringEvents = settings.recurringEvents;
            upgradeNotification = settings.upgradeNotification;
            // Each of the three arrays stays null when the server sent none. Otherwise null
            // entries are dropped and the rest are copied in order into this namespace's types,
            // and advanced setting names become enum values through ParseOption.
            advancedSetting = settings.advancedSetting == null ? null : settings.advancedSetting.Where(s => s != null)
                .Select(s => new AdvancedSetting { name = ParseOption(s.name), type = s.type, value = s.value }).ToArray();
            emailToCaseRoutingAddress = settings.emailToCaseRoutingAddress == null ? null : settings.emailToCaseRoutingAddress.Where(a => a != null)
                .Select(a => new EmailToCaseRoutingAddress { name = a.name, emailAddress = a.emailAddress, fromAddressFilter = a.fromAddressFilter }).ToArray();
            // Each remaining server entry is handed to the SyncEntity constructor.
            entitySetting = settings.entitySetting == null ? null : settings.entitySetting.Where(e => e != null).Select(e => new SyncEntity(e)).ToArray();
        }

        /// <summary>
        /// Unqualified elements carry no namespace, unlike the root element, and each one is named
        /// after its property.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool addEmail { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string addEmailForwardingAddress { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool addEmailAttachment { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public int attachmentSizeLimit { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string clientVersionNumber { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool upgradeNotification { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string personAccountRecordTypeId { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool addCase { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool sidePanel { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool syncRecurringEvents { get; set; }

        /// <summary>
        /// Naming the element on an array property writes each entry as a repeated advancedSetting
        /// element directly under the root, with no wrapping list element.
        /// </summary>
        [XmlElement("advancedSetting", Form = XmlSchemaForm.Unqualified)]
        public AdvancedSetting[] advancedSetting { get; set; }

        [XmlElement("emailToCaseRoutingAddress", Form = XmlSchemaForm.Unqualified)]
        public EmailToCaseRoutingAddress[] emailToCaseRoutingAddress { get; set; }

        [XmlElement("entitySetting", Form = XmlSchemaForm.Unqualified)]
        public SyncEntity[] entitySetting { get; set; }

        /// <summary>
        /// The explicit interface members return the arrays themselves as lists, so callers see
        /// null when there is none and can replace entries but not add or remove them.
        /// </summary>
        IList<ITellerixAdvancedSetting> IEmailClientConfiguration.AdvancedSettings
        {
            get { return advancedSetting; }
        }

        IList<ITellerixServerSyncEntityConfiguration> IEmailClientConfiguration.EntitySettings
        {
            get { return entitySetting; }
        }

        IList<IEmailToCaseRoutingAddress> IEmailClientConfiguration.EmailToCaseRoutingAddresses
        {
            get { return emailToCaseRoutingAddress; }
        }

        private static AdvancedOptionType ParseOption(string name)
        {
            AdvancedOptionType option;
            // A name must both parse and be a declared member. TryParse alone would accept a
            // number such as "99" that names no member; that case becomes Undefined, as does any
            // unknown or null name.
            return Enum.TryParse(name, out option) && Enum.IsDefined(typeof(AdvancedOptionType), option) ? option : AdvancedOptionType.Undefined;
        }
    }

    /// <summary>
    /// One advanced option (name, type and value as text) of the e-mail client settings.
    /// </summary>
    [XmlType(Namespace = "http://emailSyncConfig")]
    public class AdvancedSetting : ITellerixAdvancedSetting
    {
        /// <summary>
        /// Stored as the enum, which XmlSerializer writes and reads by member name.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public AdvancedOptionType name { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string type { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string value { get; set; }
    }
}
