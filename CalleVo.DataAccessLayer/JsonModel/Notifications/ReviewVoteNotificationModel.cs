/*
 * Reports a vote-count change on one review, with its timestamp.
 */
namespace CalleVo.DataAccessLayer.JsonModel.Notifications
{
    public class ReviewVoteNotificationModel : NotificationBaseModel
    {
        public int ReviewId { set; get; }
        public int UpvoteDelta { set; get; }
    }
}
