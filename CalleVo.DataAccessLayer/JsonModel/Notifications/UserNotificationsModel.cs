using System;

namespace CalleVo.DataAccessLayer.JsonModel.Notifications
{
    /// <summary>
    /// A model of the notifications that should be displayed to the user.
    /// We retrieve, but don't display a couple of older ones.  The rest
    /// are displayed.
    /// </summary>
    public class UserNotificationsModel
    {
        /// <summary>
        /// When was the stuff sent to us.
        /// </summary>
        public DateTime WhenRetrieved { get; set; }

        /// <summary>
        /// None of the arrays has an initializer, so each is null when the JSON leaves it out.
        /// Check for null before iterating.
        /// </summary>
        public ReviewVoteNotificationModel[] NewReviewVotes { set; get; }
        public ReviewVoteNotificationModel[] RecentSeenReviewVotes { set; get; }

        /// <summary>
        /// Contains all the admin messages we have retrieved but not yet displayed...
        /// </summary>
        public AdminMessageNotificationModel[] AdminMessageNotifications { set; get; }

        /// <summary>
        /// Tell us about a new cider.
        /// </summary>
        public NewCiderNotificationModel[] NewCiderNotifications { get; set; }
    }
}
