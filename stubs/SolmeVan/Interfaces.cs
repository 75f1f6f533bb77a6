// Stand-in for the COM library for MAPI ("SolmeVan") and for ADODB: the interfaces and enums the
// project's code calls. The classes behind them are in Rdo.cs, Store.cs and Sql.cs.
using System;
using System.Collections;

namespace SolmeVan
{
    /// <summary>
    /// Declares the COM surface as plain C# interfaces with no COM attributes or interface GUIDs,
    /// plus enums whose values are only the ones listed, so rdoCategoryColor has no named members
    /// at all. Several interfaces only rename their base, such as RDOMail over IRDOMail and
    /// RDOFolder over IRDOFolder2. ISafeMailItem re-declares two ISafeItem members with new. Every
    /// member here is a signature only, so all behaviour lives in the classes that implement these
    /// interfaces.
    /// </summary>
    public interface IUnknown { }

    public enum rdoDefaultFolders { olFolderDeletedItems = 3, olFolderSentMail = 5, olFolderInbox = 6, olFolderCalendar = 9, olFolderContacts = 10, olFolderTasks = 13 }
    public enum rdoItemType { olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3, olNoteItem = 5 }
    public enum rdoRecurrenceType { olRecursDaily = 0, olRecursWeekly = 1, olRecursMonthly = 2, olRecursMonthNth = 3, olRecursYearly = 5, olRecursYearNth = 6 }
    public enum rdoRecurrenceEndKind { olEndByDate = 1, olEndAfterOccurrences = 2, olNoEndDate = 3 }
    public enum rdoRecurrenceState { olApptNotRecurring = 0, olApptMaster = 1, olApptException = 3 }
    public enum rdoPickFolderFlags { rdPF_SingleSelect = 1 }
    public enum rdoCategoryColor { }

    public interface RDOSession : IRDOSession { }
    public interface IRDOSession : IUnknown
    {
        bool LoggedOn { get; }
        void Logon(string ProfileName = null);
        void Logoff();
        string ProfileName { get; }
        RDOProfiles Profiles { get; }
        string OutlookVersion { get; }
        RDOAddressEntry CurrentUser { get; }
        RDOTimezones TimeZones { get; }
        RDOAccounts Accounts { get; }
        iRDOStores Stores { get; }
        int ExchangeConnectionMode { get; }
        string ExchangeMailboxServerName { get; }
        string ExchangeMailboxServerVersion { get; }
        bool CompareEntryIDs(string EntryID1, string EntryID2);
        RDOAddressEntry GetAddressEntryFromID(string EntryID, object Flags = null);
        RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType);
        RDOFolder GetFolderFromID(string EntryIDFolder, string EntryIDStore = null, int Flags = 0);
        RDOMail GetMessageFromID(string EntryIDMessage, string EntryIDStore = null, int Flags = 0);
        object GetRDOObjectFromOutlookObject(object OutlookObject, object GetParentObject = null);
        RDOFolder PickFolder(object Folder, string Caption, object ParentWindow, object Flags, object FolderType);
    }

    public interface RDOProfiles : IEnumerable { int Count { get; } string DefaultProfileName { get; } }
    public interface RDOTimezones { RDOTimezone CurrentTimeZone { get; } }
    public interface RDOTimezone { string Name { get; } }
    public interface RDOAccounts : IEnumerable { }
    public interface RDOAccount : IUnknown { string Name { get; } string AccountTypeStr { get; } }
    public interface RDOAddressEntry : IUnknown { string Name { get; } string SMTPAddress { get; } }
    public interface iRDOStores : IEnumerable { }
    public interface RDOStore : IUnknown { string EntryID { get; } string Name { get; } int StoreKind { get; } IRDOCategories Categories { get; } }
    public interface RDOPstStore : RDOStore { string PstPath { get; } }

    public interface IRDOCategories : IEnumerable
    {
        int Count { get; }
        IRDOCategory Add(string Name, object Color = null, object ShortcutKey = null);
        void Remove(object Key);
    }
    public interface IRDOCategory { string Name { get; set; } string CategoryID { get; } rdoCategoryColor Color { get; set; } int ShortcutKey { get; } }

    public interface IRDOFolder : IUnknown
    {
        string EntryID { get; }
        string StoreID { get; }
        string Name { get; }
        string DefaultMessageClass { get; }
        object Parent { get; }
        RDOItems Items { get; }
        RDOItems HiddenItems { get; }
    }
    public interface IRDOFolder2 : IRDOFolder { string FolderPath { get; } }
    public interface RDOFolder : IRDOFolder2 { }

    public interface RDOItems : IUnknown
    {
        RDOMail Add(object Type = null);
        RDOMail Find(string Filter);
        MAPITable MAPITable { get; }
    }
    public interface MAPITable : IUnknown { object ExecSQL(string SQLCommand); }

    public interface IRDOMail : IUnknown
    {
        string EntryID { get; }
        string MessageClass { get; set; }
        string Subject { get; set; }
        string Categories { get; set; }
        DateTime LastModificationTime { get; }
        RDOUserProperties UserProperties { get; }
        object get_Fields(object PropTag);
        void set_Fields(object PropTag, object Value);
        int GetIDsFromNames(string GUID, object ID);
        void Save();
        void Display(object Modal = null, object ParentWnd = null);
        RDOMail Move(IRDOFolder DestFolder);
        void Delete(object DeleteFlags = null);
    }
    public interface RDOMail : IRDOMail { }
    public interface RDOUserProperties { void Remove(object Index); }

    public interface IRDOContactItem : IRDOMail
    {
        string AssistantTelephoneNumber { get; set; }
        string Business2TelephoneNumber { get; set; }
        string BusinessFaxNumber { get; set; }
        string BusinessTelephoneNumber { get; set; }
        string CallbackTelephoneNumber { get; set; }
        string CarTelephoneNumber { get; set; }
        string CompanyMainTelephoneNumber { get; set; }
        string Home2TelephoneNumber { get; set; }
        string HomeFaxNumber { get; set; }
        string HomeTelephoneNumber { get; set; }
        string MobileTelephoneNumber { get; set; }
        string OtherFaxNumber { get; set; }
        string OtherTelephoneNumber { get; set; }
        string PrimaryTelephoneNumber { get; set; }
        string RadioTelephoneNumber { get; set; }
        string TTYTDDTelephoneNumber { get; set; }
    }
    public interface RDOContactItem : IRDOContactItem, RDOMail { }

    public interface IRDOAppointmentItem : IRDOMail
    {
        RDOFields Fields { get; }
        rdoRecurrenceState RecurrenceState { get; }
        string GlobalAppointmentID { get; }
        RDORecurrencePattern GetRecurrencePattern();
    }
    public interface RDOAppointmentItem : IRDOAppointmentItem, RDOMail { }
    public interface RDOFields { object this[object PropTag] { get; set; } }

    public interface IRDOTaskItem : IRDOMail { }
    public interface RDOTaskItem : IRDOTaskItem, RDOMail { }

    public interface RDORecurrencePattern : IUnknown
    {
        rdoRecurrenceType RecurrenceType { get; }
        int DayOfWeekMask { get; }
        int Interval { get; }
        int DayOfMonth { get; }
        int MonthOfYear { get; }
        int Instance { get; }
        rdoRecurrenceEndKind PatternEndKind { get; }
        DateTime PatternEndDate { get; }
        int Occurrences { get; }
        DateTime StartTime { get; }
        RDOExceptions Exceptions { get; }
    }
    public interface RDOExceptions : IEnumerable { int Count { get; } }
    public interface RDOException : IUnknown { bool Deleted { get; } DateTime OriginalDate { get; } RDOMail Item { get; } }

    public interface ISafeItem : IUnknown
    {
        object Item { get; set; }
        string Body { get; }
        int GetIDsFromNames(string GUID, object ID);
        void set_Fields(object PropTag, object Value);
    }
    public interface ISafeMailItem : ISafeItem
    {
        new int GetIDsFromNames(string GUID, object ID);
        new void set_Fields(object PropTag, object Value);
    }
    public interface SafeMailItem : ISafeMailItem
    {
        RDOAddressEntry Sender { get; }
        SafeRecipients Recipients { get; }
        SafeAttachments Attachments { get; }
    }
    public interface SafeRecipients : IEnumerable { int Count { get; } }
    public interface SafeRecipient { string Address { get; } RDOAddressEntry AddressEntry { get; } int Type { get; } }
    public interface SafeAttachments : IEnumerable { int Count { get; } }
    public interface Attachment { string FileName { get; } int Size { get; } void SaveAsFile(string Path); }
    public interface SafeContactItem : ISafeItem { }
    public interface SafeAppointmentItem : ISafeItem { }
    public interface SafeTaskItem : ISafeItem { }

    public interface MAPIUtils : IUnknown
    {
        object HrGetOneProp(object MAPIProp, int PropTag);
        void HrSetOneProp(object MAPIProp, int PropTag, object Value, bool bSave = true);
    }

    // Named by the loader only; nothing here creates them.
    public interface MAPIFolder : IUnknown { string EntryID { get; } }
    public interface AddressLists : IUnknown { }
    public interface SafeCurrentUser : IUnknown { }
    public interface SafeDistList : IUnknown { }
    public interface SafeInspector : IUnknown { }
    public interface SafeJournalItem : IUnknown { }
    public interface SafeMeetingItem : IUnknown { }
    public interface SafePostItem : IUnknown { }
    public interface SafeReportItem : IUnknown { }
}

namespace ADODB
{
    public interface Recordset
    {
        bool BOF { get; }
        bool EOF { get; }
        int RecordCount { get; }
        Fields Fields { get; }
        void MoveFirst();
        void MoveNext();
    }
    public interface Fields : IEnumerable { int Count { get; } Field this[object Index] { get; } }
    public interface Field { string Name { get; } object Value { get; } }
}
