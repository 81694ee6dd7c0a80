namespace CalleVo.DataAccessLayer.JsonModel.Notifications
{
    using System;

    /// <summary>
    /// General information for a notification from the server as JSON objects..
    /// </summary>
    public class NotificationBaseModel
    {
        /// <summary>
        /// When did the notification event occur.
        /// </summary>
        public DateTime NotificationDateStamp { get; set; }
    }
}
