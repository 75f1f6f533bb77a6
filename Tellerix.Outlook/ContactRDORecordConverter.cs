/*
 * Maps Outlook contact items to and from IOLRecord field sets, as the contact-typed
 * RDORecordConverter. Create and update both open the contact through the Outlook session by
 * EntryID and wrap it in a SafeContactItem from RdoHelper. They then pass it to
 * UpdateItemInOutlook, which writes the record's fields in the persistence's updating sequence,
 * saves an RDO view of the item and then saves the Outlook item itself. After a read, each of the
 * three email slots whose address type is "EX" has its address resolved to SMTP form and written
 * back into the record. Two COM error codes become OLRecordNotFoundException or
 * OLRecordModifiedException, and the COM objects the methods obtain are released in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using SolmeVan;
using Tellerix.Outlook;
using Tellerix.Util.Common;
using Microsoft.Office.Interop.Outlook;
using Tellerix.Common.Utilities;

namespace Tellerix.Outlook
{
    /// <summary>
    /// RDO Contact helper.
    /// </summary>
    class ContactRDORecordConverter : RDORecordConverter
    {
        // get/set field
        private const string FieldEmailDisplayName = "EMAIL1DISPLAYNAME";
        /// <summary>
        /// Field names for the three email slots are upper case because UpdateSafeItemFromRecord
        /// switches on the upper-cased field name, so FieldEmail2 and FieldEmail3 only match in
        /// that form.
        /// </summary>
        private const string FieldEmail2DisplayName = "EMAIL2DISPLAYNAME";
        private const string FieldEmail3DisplayName = "EMAIL3DISPLAYNAME";
        private const string FieldEmailAddressType = "EMAIL1ADDRESSTYPE";
        private const string FieldEmail2AddressType = "EMAIL2ADDRESSTYPE";
        private const string FieldEmail3AddressType = "EMAIL3ADDRESSTYPE";
        private const string FieldEmail2 = "EMAIL2ADDRESS";
        private const string FieldEmail3 = "EMAIL3ADDRESS";
        
        // readonly field
        private const string FieldEmail2AddressEntryId = "EMAIL2ENTRYID";
        /// <summary>
        /// Entry-id fields: CheckExchangeEmailAddressOnRead reads the address entry through these,
        /// and UpdateSmtpAddressRelatedFields writes them to the item before the address itself.
        /// </summary>
        private const string FieldEmail3AddressEntryId = "EMAIL3ENTRYID";
        private const string FieldEmailAddressEntryId = "EMAIL1ENTRYID";
        private const string FieldBirthday = "BIRTHDAY";

        // values
        private const string ExchangeAddressType = "EX";
        /// <summary>
        /// Written as the address type when a record has an email address but no address type
        /// field, while "EX" marks addresses that are resolved to SMTP on read.
        /// </summary>
        private const string SMTPAddressType = "SMTP";

        /// <summary>
        /// Constructor.
        /// Does not own rdoHelper or propertiesXmlPersistence.
        /// </summary>
        /// <param name="rdoHelper">RDO helper.</param>
        /// <param name="outlookPropertiesXmlPersistence">Outlook XML persistence.</param>
        public ContactRDORecordConverter(RdoHelper rdoHelper, OLPropertiesXmlPersistence outlookPropertiesXmlPersistence)
            : base(OLEntityType.Contact, rdoHelper, outlookPropertiesXmlPersistence)
        {
        }

        /// <summary>
        /// Creates a record and returns record id.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="record"></param>
        /// <returns></returns>
        public override OLRecordId CreateRecord(RDOFolder folder, IOLRecord record)
        {
            // Both arguments are required, and the converter must not be disposed, before any COM
            // object is touched.
            ErrorCheck.NotNull(folder, "folder is null");
            ErrorCheck.NotNull(record, "record is null");
            CheckObjectDisposed();
            
            // Declared outside the try and started as null so the finally block can release
            // whichever objects were obtained before a failure.
            RDOItems rdoItems = null;
            RDOMail mail = null;
            SafeContactItem item = null;
            ContactItem contactItem = null;
            try
            {
                rdoItems = folder.Items;
                mail = rdoItems.Add(rdoItemType.olContactItem);
                // The new item is saved empty first so it has an EntryID, which the Outlook
                // session then uses to open it in the folder's store.
                mail.Save();
                // The same item is reopened through the Outlook object model, and its fields are
                // written through this ContactItem and an RDO view of it, not through mail.
                contactItem = OutlookApplication.Session.GetItemFromID(mail.EntryID, folder.StoreID) as ContactItem;

                // UpdateItemInOutlook and RdoHelper's default field handler work on this
                // SafeContactItem wrapper around the Outlook item.
                item = RdoHelper.CreateInstance("SolmeVan.SafeContactItem") as SafeContactItem;
                item.Item = contactItem;

                UpdateItemInOutlook(OutlookPropertiesXmlPersistence, record, item);
                // The returned id is the EntryID of the item created here, which DoUpdate later
                // passes back to GetItemFromID through record.Id.
                return new OLRecordId(mail.EntryID);
            }
            finally
            {
                // Released in finally, so the COM references are dropped whether the field update
                // and save succeed or throw.
                COMHelper.FinalReleaseComObject(ref rdoItems);
                COMHelper.FinalReleaseComObject(ref mail);
                COMHelper.FinalReleaseComObject(ref item);
                COMHelper.FinalReleaseComObject(ref contactItem);
            }
        }

        /// <summary>
        /// Updates an item.
        /// </summary>
        /// <param name="folderEntryId"></param>
        /// <param name="storeEntryId"></param>
        /// <param name="record"></param>
        /// <param name="modifiedSince"></param>
        public override void DoUpdate(string folderEntryId, string storeEntryId, IOLRecord record, DateTime? modifiedSince, bool forceUpdate)
        {
            SafeContactItem item = null;
            ContactItem contactItem = null;
            
            try
            {
                // record.Id holds the item's EntryID; an id that cannot be opened surfaces as a
                // COMException, handled below.
                contactItem =
                    (ContactItem)OutlookApplication.Session.GetItemFromID(record.Id.ToString(), storeEntryId);
                // The concurrency check is skipped when forceUpdate is true. Otherwise
                // modifiedSince must have a value, since .Value on a null DateTime? throws
                // InvalidOperationException.
                if (!forceUpdate)
                {
                    DateTime lastModificationTime = contactItem.LastModificationTime;
                    // Both times are compared in UTC. For example, an item last modified at 10:05
                    // UTC with modifiedSince at 10:00 UTC throws, while equal times go on to the
                    // update.
                    if (lastModificationTime.ToUniversalTime() > modifiedSince.Value.ToUniversalTime())
                    {
                        throw new OLRecordModifiedException("Item has been modified", record.Id.ToString());
                    }
                }

                // Wrapped the same way as in CreateRecord, so both paths write the fields and save
                // through UpdateItemInOutlook.
                item = RdoHelper.CreateInstance("SolmeVan.SafeContactItem") as SafeContactItem;
                item.Item = contactItem;

                UpdateItemInOutlook(OutlookPropertiesXmlPersistence, record, item);
            }
            catch (COMException e)
            {
                // This COM error code, whether from the lookup or from the update, is reported as
                // the record not being found. Any other COMException is rethrown with its original
                // stack. OLRecordModifiedException is not a COMException and passes straight
                // through.
                if (e.ErrorCode == -2147221233)
                {
                    throw new OLRecordNotFoundException(e.Message, e);
                }
                throw;
            }
            finally
            {
                // Runs on every exit path, including the modified and not-found exceptions.
                COMHelper.FinalReleaseComObject(ref item);
                COMHelper.FinalReleaseComObject(ref contactItem);
            }
        }

        /// <summary>
        /// Post processing that is called during post processing.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="record"></param>
        /// <param name="mappedFields"></param>
        /// <param name="storeEntryId"></param>
        /// <param name="rdoItem"></param>
        protected override void PostReadRecordProcessing(IRDOFolder folder, IOLRecord record, IEnumerable<string> mappedFields, OLRecordId storeEntryId, ref IRDOMail rdoItem)
        {
            // Base read processing runs before the email checks below, which then work on the
            // record as the base leaves it.
            base.PostReadRecordProcessing(folder, record, mappedFields, storeEntryId, ref rdoItem);

            // Each call handles one email slot, given that slot's type, address and entry-id field
            // names.
            CheckExchangeEmailAddressOnRead(storeEntryId, folder, record, FieldEmailAddressType, "EMAIL1ADDRESS", FieldEmailAddressEntryId);
            CheckExchangeEmailAddressOnRead(storeEntryId, folder, record, FieldEmail2AddressType, FieldEmail2, FieldEmail2AddressEntryId);
            CheckExchangeEmailAddressOnRead(storeEntryId, folder, record, FieldEmail3AddressType, FieldEmail3, FieldEmail3AddressEntryId);
        }

        /// <summary>
        /// Updates the SafeItem using the supplied 'record' Outlook record.
        /// </summary>
        /// <param name="outlookPropertiesXmlPersistence">PropertiesXmlPersistence.</param>
        /// <param name="record">OlRecord with new settings.</param>
        /// <param name="item">SafeItem to be updated.</param>
        private void UpdateSafeItemFromRecord(OLPropertiesXmlPersistence outlookPropertiesXmlPersistence, 
                                              IOLRecord record, SafeContactItem item)
        {
            ErrorCheck.NotNull(outlookPropertiesXmlPersistence, "outlookPropertiesXmlPersistence is null");
            ErrorCheck.NotNull(record, "record is null");
            ErrorCheck.NotNull(item, "item is null");

            // Need to sort fields according to the updating sequence
            IEnumerable<string> sortedFieldNames = outlookPropertiesXmlPersistence.SortByUpdatingSequence(record.EntityType, record.GetFields());
            RDOContactItem rdoContactItem = null;
            
            try
            {
                // This RDO view of the same Outlook item takes the fax, telephone and email
                // fields. Body and all other fields go through the SafeContactItem, and the view
                // is saved after the loop.
                rdoContactItem = (RdoHelper.RdoSession.GetRDOObjectFromOutlookObject(item.Item, Type.Missing)) as RDOContactItem;

                foreach (var propName in sortedFieldNames)
                {
                    // Only the switch uses the upper-cased name; record lookups and the default
                    // handler still get the original propName.
                    string propNameInUpperCase = propName.ToUpperInvariant();
                    switch (propNameInUpperCase)
                    {
                        // The body is left alone when the record value equals either the current
                        // body or its Tellerix-formatted form. Otherwise it is written through the
                        // olContactBody field on the SafeContactItem.
                        case "BODY":
                            // Notes fields only allow up to 32kb's, if over then exception will be thrown
                            // Tellerix truncates the notes field.
                            string fieldValue = record.GetString(propName);

                            // Only set notes if field value dirty; value maybe corrupted (truncated) somehow
                            if (Object.Equals(fieldValue, item.Body) ||
                                Object.Equals(fieldValue, LandanorFieldFormatter.ConvertToTellerixField(item.Body)))
                                break; // nothings changed

                            // Use Setfields instead of item.body setter, as text is converted to rich text and can be truncated. 
                            item.set_Fields(OutlookConstant.olContactBody, fieldValue);
                            break;
                        
                        // All three email slots share one helper, which writes the entry id,
                        // address type, address and display name together.
                        case OutlookDictionaryName.Email1Address:
                            UpdateSmtpAddressRelatedFields(record, rdoContactItem, propNameInUpperCase, FieldEmailAddressType, 
                                                           FieldEmailDisplayName, FieldEmailAddressEntryId);
                            break;

                        case FieldEmail2:
                            UpdateSmtpAddressRelatedFields(record, rdoContactItem, propNameInUpperCase, FieldEmail2AddressType, 
                                                            FieldEmail2DisplayName, FieldEmail2AddressEntryId);
                            break;

                        case FieldEmail3:
                            UpdateSmtpAddressRelatedFields(record, rdoContactItem, propNameInUpperCase, FieldEmail3AddressType, 
                                                            FieldEmail3DisplayName, FieldEmail3AddressEntryId);
                            break;

                        // These fax and telephone numbers are set as typed properties on the RDO
                        // view instead of going through the default handler.
                        case OutlookDictionaryName.BusinessFaxNumber:
                            rdoContactItem.BusinessFaxNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.HomeFaxNumber:
                            rdoContactItem.HomeFaxNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.OtherFaxNumber:
                            rdoContactItem.OtherFaxNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.AssistantTelephoneNumber:
                            rdoContactItem.AssistantTelephoneNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.Business2TelephoneNumber:
                            rdoContactItem.Business2TelephoneNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.BusinessTelephoneNumber:
                            rdoContactItem.BusinessTelephoneNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.CallbackTelephoneNumber:
                            rdoContactItem.CallbackTelephoneNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.CarTelephoneNumber:
                            rdoContactItem.CarTelephoneNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.CompanyMainTelephoneNumber:
                            rdoContactItem.CompanyMainTelephoneNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.Home2TelephoneNumber:
                            rdoContactItem.Home2TelephoneNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.HomeTelephoneNumber:
                            rdoContactItem.HomeTelephoneNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.MobileTelephoneNumber:
                            rdoContactItem.MobileTelephoneNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.OtherTelephoneNumber:
                            rdoContactItem.OtherTelephoneNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.PrimaryTelephoneNumber:
                            rdoContactItem.PrimaryTelephoneNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.RadioTelephoneNumber:
                            rdoContactItem.RadioTelephoneNumber = record.GetString(propName);
                            break;

                        case OutlookDictionaryName.TTYTDDTelephoneNumber:
                            rdoContactItem.TTYTDDTelephoneNumber = record.GetString(propName);

                            break;

                        // Any field not listed above is handed to RdoHelper, which writes it on
                        // the SafeContactItem.
                        default:
                            RdoHelper.UpdatePropertyInContactSafeItem(record, item, propName);
                            break;
                    }
                }

                // Save Contact
                rdoContactItem.Save();
            }
            finally
            {
                // Only the RDO view is released here; the SafeContactItem and its Outlook item are
                // released by the calling CreateRecord or DoUpdate.
                COMHelper.FinalReleaseComObject(ref rdoContactItem);
            }
        }

        /// <summary>
        /// Get email address entry id for an email address.
        /// </summary>
        /// <param name="store">Store id.</param>
        /// <param name="folder">Folder id.</param>
        /// <param name="record">Record to which the email address belongs.</param>
        /// <param name="emailAddressTypeField">Email address type field.</param>
        /// <param name="emailAddressField">Email address field.</param>
        /// <param name="emailEntryIdField">Email entry id field.</param>
        private void CheckExchangeEmailAddressOnRead(OLRecordId store, IRDOFolder folder, IOLRecord record, 
                                                     string emailAddressTypeField, string emailAddressField, string emailEntryIdField)
        {
            // Check if Exchange address: outlook stores X400 as address type "EX" and does not resolve email address.
            string emailAddressType = record.GetString(emailAddressTypeField);
            // Nothing changes when the type field has no value. The address is replaced only when
            // it is non-empty and its type equals "EX" ignoring case, so "ex" also matches.
            if (emailAddressType != null)
            {
                string emailAddress = record.GetString(emailAddressField);
                if (!string.IsNullOrEmpty(emailAddress) &&
                    string.Compare(emailAddressType, ExchangeAddressType, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Get the email entryid (e.g. EMAIL1ENTRYID) in Outlook app
                    string entryId = null;
                    // The entry id is read from the stored Outlook item, not from record, looked
                    // up by the record's id and the store id.
                    object entryIdPropertyValue = RdoHelper.GetOutlookItemPropertyValue(folder, record.EntityType, emailEntryIdField, record.Id.ToString(), store.ToString());
                    if (entryIdPropertyValue != null)
                    {
                        StringBuilder entryIdStrBuilder = new StringBuilder();
                        // The property value is treated as an array of bytes, and each byte is
                        // appended as two lower-case hex digits; for example, bytes 0x0A and 0xFF
                        // give "0aff".
                        foreach (var value in (object[]) entryIdPropertyValue)
                        {
                            entryIdStrBuilder.AppendFormat("{0:x2}", (byte) value);
                        }
                        entryId = entryIdStrBuilder.ToString();
                    }

                    // If no entry id was read, or resolution gives an empty string, the record
                    // keeps the address it was read with.
                    if (!string.IsNullOrEmpty(entryId))
                    {
                        // Resolve the email address in SMTP format. (e.g. if EX address, get the email address in SMTP format)
                        string smtpEmailAddress = RdoHelper.GetAddressEntrySMTPAddress(entryId);
                        if (!string.IsNullOrEmpty(smtpEmailAddress))
                        {
                            // Update the email address
                            record.SetString(emailAddressField, smtpEmailAddress);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update email related fields for a smtp address
        /// </summary>
        /// <param name="record">record</param>
        /// 
        /// <param name="item">RDO contact item.</param>
        /// <param name="propName">Field name.</param>
        /// <param name="emailAddressTypeField">Email type.</param>
        /// <param name="emailAddressDisplayField">Email display name field.</param>
        /// <param name="emailEntryIdField">Entry id field.</param>
        private void UpdateSmtpAddressRelatedFields(IOLRecord record, RDOContactItem item, string propName,
                                                    string emailAddressTypeField, string emailAddressDisplayField, string emailEntryIdField)
        {
            // The contact is passed as an RDOMail because the RdoHelper update calls take that
            // type.
            RDOMail mailItem = item as RDOMail;
            // Writes the entry id first, then the address type, the address and the display name,
            // each from the record's value for that field.
            RdoHelper.UpdatePropertyInRDOItem(record, mailItem, emailEntryIdField);
            // When the record has no type field, "SMTP" is written as this slot's address type.
            UpdateStringValueInRDOItemWithDefaultValue(record, mailItem, emailAddressTypeField, SMTPAddressType);
            RdoHelper.UpdatePropertyInRDOItem(record, mailItem, propName);
            RdoHelper.UpdatePropertyInRDOItem(record, mailItem, emailAddressDisplayField);
        }
        
        /// <summary>
        /// Updates an item in Outlook.
        /// </summary>
        /// <param name="outlookPropertiesXmlPersistence">Xml properties.</param>
        /// <param name="record">Record with updated settings.</param>
        /// <param name="item">Outlook item.</param>
        private void UpdateItemInOutlook(OLPropertiesXmlPersistence outlookPropertiesXmlPersistence, 
                                         IOLRecord record, SafeContactItem item)
        {
            // The fields are written and the RDO view is saved before the Outlook item itself is
            // saved.
            UpdateSafeItemFromRecord(outlookPropertiesXmlPersistence, record, item);

            var contactItem = (ContactItem)item.Item;
            try
            {
                // This second save goes through the Outlook object model, on the same item the RDO
                // view was saved from.
                contactItem.Save();
            }
            catch (COMException e)
            {
                // This COM error code from the save is reported as the record having been
                // modified, keyed by the record id; other COM errors are rethrown unchanged.
                if (e.ErrorCode == -2147221239)
                {
                    throw new OLRecordModifiedException(e.Message, record.Id.ToString());
                }

                throw;
            }
        }

        /// <summary>
        /// Updates string value with default value if none set.
        /// Note: would not be persisted in record as additional loop required to go thru fields.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="item"></param>
        /// <param name="propName"></param>
        /// <param name="propDefaultValue"></param>
        private void UpdateStringValueInRDOItemWithDefaultValue(IOLRecord record, RDOMail item, string propName, string propDefaultValue)
        {
            // Records whether the default was added here, so the finally block removes only a
            // field this method added.
            bool removeDefaultValue = false;
            try
            {
                // Set default value if none exists
                if (!record.HasField(propName))
                {
                    // The default goes into the record because UpdatePropertyInRDOItem takes its
                    // value from the record.
                    record.SetString(propName, propDefaultValue);
                    removeDefaultValue = true;
                }

                RdoHelper.UpdatePropertyInRDOItem(record, item, propName);
            }
            finally
            {
                // Runs even if the item update throws, so the record ends with the same fields it
                // started with.
                if (removeDefaultValue)
                    record.RemoveField(propName);
            }
        }
    }
}
