/*
 * Carries the id of a newly announced cider with its notification timestamp.
 */
namespace CalleVo.DataAccessLayer.JsonModel.Notifications
{
    public class NewCiderNotificationModel : NotificationBaseModel
    {
        public int CiderId { get; set; }
    }
}
