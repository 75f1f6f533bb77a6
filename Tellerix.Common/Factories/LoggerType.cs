namespace Tellerix.Common.Factories
{
    /// <summary>
    /// Use this to create an instance of <see cref="LoggerFactory"/> for a given area.
    /// </summary>
    public enum LoggerType
    {
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure is generic enough
        /// to be used globally from anywhere.
        /// </summary>
        General = 0,
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure are specific
        /// to be used in the database layer.
        /// </summary>
        DBLayer = 1,
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure are specific
        /// to be used in the caching classes.
        /// </summary>
        Cache = 2,
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure are specific
        /// to be used in the AddInConfiguration classes.
        /// </summary>
        Configuration = 3,
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure are specific
        /// to be used by all of the Outlook AuditRecord classes.
        /// </summary>
        OlAudit = 4,
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure are specific
        /// to be used by all of the Salesforce AuditRecord classes.
        /// </summary>
        TellerixAudit = 5,
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure are specific
        /// to be used by all of the Salesforce AuditRecords used in creating records.
        /// </summary>
        TellerixAuditCreate = 6,
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure are specific
        /// to be used by all of the Salesforce AuditRecords used in updating records.
        /// </summary>
        TellerixAuditUpdate = 7,
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure are specific
        /// to be used by all of the Salesforce AuditRecords used in deleting records.
        /// </summary>
        TellerixAuditDelete = 8,
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure are specific
        /// to be used by all of the Outlook AuditRecord used in creating records.
        /// </summary>
        OlAuditCreate = 9,
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure are specific
        /// to be used by all of the Outlook AuditRecord used in updating records.
        /// </summary>
        OlAuditUpdate = 10,
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure are specific
        /// to be used by all of the Outlook AuditRecord used in deleting records.
        /// </summary>
        OlAuditDelete = 11,
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure are specific
        /// to be used by all of the Salesforce session classes.
        /// </summary>
        TellerixSession = 12,
        /// <summary>
        /// Members are numbered explicitly from 0 to 28 with no gaps. Any int from 0 to 28 cast to
        /// LoggerType names a defined category, and one outside that range does not. An unset
        /// LoggerType field holds 0, which is General.
        /// </summary>
        OutlookSession = 13,
        /// <summary>
        /// The loggers whose <see cref="log4net.IAppender"/>'s format and structure are specific
        /// to be used by all of the Outlook
        /// </summary>
        RdoHelper = 14,
        OutlookHistory = 15,
        OLSyncConnector = 16,
        OblaNia = 17,
        SyncEngine = 18,
        Remoting = 19,
        UI = 20,
        Addin = 21,
        TellerixHistory = 22,
        TellerixReplication = 23,
        DatabasePersistence = 24,
        PerformanceTellerixSession = 25,
        ADXAddinWebPanel = 26,
        AddinWebPanel = 27,
        /// <summary>
        /// Add new categories after this one with the next number, 29, rather than renumbering.
        /// Otherwise an existing number would name a different category wherever it is stored or
        /// passed as an int.
        /// </summary>
        Localization = 28
    }
}
