namespace Tellerix.Application
{
    /// <summary>
    /// Tags identifying balloon messages.
    /// </summary>
    internal enum BalloonMessageTag
    {
        /// <summary>
        /// Multiple queue message.
        /// </summary>
        MultipleQueueMessage = 0,

        /// <summary>
        /// Product upgrade notification.
        /// </summary>
        ProductUpgradeNotification = 1,

        /// <summary>
        /// Private record sync setting reminder.
        /// </summary>
        PrivateRecordSyncSettingReminder = 2,

        /// <summary>
        /// Any other message.
        /// </summary>
        Others = 3,
    }
}
