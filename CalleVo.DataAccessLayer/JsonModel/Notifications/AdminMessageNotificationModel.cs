namespace CalleVo.DataAccessLayer.JsonModel.Notifications
{
    /// <summary>
    /// A message to the user in one of the supported languages.
    /// </summary>
    public class AdminMessageNotificationModel : NotificationBaseModel
    {
        /// <summary>
        /// The id of the message.
        /// </summary>
        public int Id { set; get; }

        /// <summary>
        /// A message can refer to a cider, a cidery, a retail place or none of them, since all
        /// three ids are nullable.
        /// </summary>
        public int? CiderId { set; get; }

        public int? CideryId { set; get; }

        public int? RetailPlaceId { set; get; }

        /// <summary>
        /// Message in the first language specified in the Accept-Language
        /// HTTP header, or the default language if unable to find a match in
        /// Accept-Language.
        /// </summary>
        public string Message { set; get; }
    }
}
