namespace CalleVo.DataAccessLayer.JsonModel
{
    using System;
    using Notifications;
    using PublicModel;

    public class TokenVerificationInfoModel
    {
        public User UserInfo { get; set; }
        /// <summary>
        /// Both update times are non-nullable, so a missing value reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime LastCiderUpdate { get; set; }
        public DateTime LastCideryUpdate { get; set; }
        public int LocMetadataVersion { set; get; }
        public int CiderMetadataVersion { set; get; }
        public PublicProfile PublicProfile { set; get; }

        /// <summary>
        /// Get the user's notifications...these need to be displayed
        /// at this point or they may be lost...
        /// </summary>
        public UserNotificationsModel Notifications { get; set; }
        public bool UseAnalyticsForCrashes { set; get; }
    }
}
