/*
 * Turns one of several notification payloads into a single display model tagged with a
 * NotificationKind. Each constructor sets the kind and copies only the fields its payload carries,
 * so the rest keep their defaults of zero or null. TextToDisplay picks its sentence from the kind,
 * and DetailsToDisplay describes the attached cidery or cider. What each one shows therefore
 * depends on which constructor was used.
 */
using CalleVo.DataAccessLayer.JsonModel.Notifications;
using System;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.PublicModel
{
    public class NotificationModel
    {

        /// <summary>
        /// For a review up-vote, it keeps the review id and the number of new likes; Message stays
        /// null.
        /// </summary>
        public NotificationModel(ReviewVoteNotificationModel reviewUpvote, Cider cider,  bool haveSeen)
        {
            NotificationKind = NotificationKind.ReviewUpVote;
            Cider = cider;
            ReviewId = reviewUpvote.ReviewId;
            UpvoteDelta = reviewUpvote.UpvoteDelta;
            HaveSeen = haveSeen;
            NotificationTime = reviewUpvote.NotificationDateStamp;

        }

        /// <summary>
        /// For a new cider, only the cider, time and seen flag are set, and the time is supplied by
        /// the caller rather than taken from a payload.
        /// </summary>
        public NotificationModel(Cider newCider, DateTime notificationTime,  bool haveSeen)
        {
            NotificationKind = NotificationKind.NewCider;
            Cider = newCider;
            NotificationTime = notificationTime;
            HaveSeen = haveSeen;

        }

        /// <summary>
        /// The kind depends on whether a retail place id came with the message. Without one, it is
        /// tagged AdminMsgNoCider and RetailPlaceId stays 0.
        /// </summary>
        public NotificationModel(AdminMessageNotificationModel adminMessage, bool haveSeen)
        {
            if (adminMessage.RetailPlaceId.HasValue)
            {
                RetailPlaceId = adminMessage.RetailPlaceId.Value;
                NotificationKind = NotificationKind.AdminMsgWithRetailPlace;
            }
            else
            {
                NotificationKind = NotificationKind.AdminMsgNoCider;
            }
            Message = adminMessage.Message;
            HaveSeen = haveSeen;
            NotificationTime = adminMessage.NotificationDateStamp;
        }

        public NotificationModel(AdminMessageNotificationModel adminMessage, Cider cider, bool haveSeen)
        {
            NotificationKind = NotificationKind.AdminMsgWithCider;
            Message = adminMessage.Message;
            Cider = cider;
            HaveSeen = haveSeen;
            NotificationTime = adminMessage.NotificationDateStamp;
        }

        public NotificationModel(AdminMessageNotificationModel adminMessage, Cidery cidery, bool haveSeen)
        {
            NotificationKind = NotificationKind.AdminMsgWithCidery;
            Message = adminMessage.Message;
            Cidery = cidery;
            HaveSeen = haveSeen;
            NotificationTime = adminMessage.NotificationDateStamp;
        }
        public NotificationKind NotificationKind { get; set; }
        public bool HaveSeen { get; set; }

        public int RetailPlaceId { get; set; }
        public Cidery Cidery { get; set; }

        public Cider Cider { get; set; }

        public int ReviewId { get; set; }

        public int UpvoteDelta { get; set; }

        //General string
        public string Message { get; set; }

        public DateTime NotificationTime { get; set; }

        public string TextToDisplay
        {

            get
            {
                if (NotificationKind == NotificationKind.NewCider)
                {
                    return "New cider from cidery you follow";
                }

                else if (NotificationKind == NotificationKind.ReviewUpVote)
                {
                    // One like reads "a like", and any other count is written as a number. A delta
                    // of 3 gives "You got 3 likes for your review of", and 0 gives "0 likes".
                    string likes = (UpvoteDelta == 1) ? "a like" : UpvoteDelta.ToString() + " likes";
                    return "You got " + likes + " for your review of";
                }
                else if (NotificationKind == NotificationKind.AdminMsgWithCider || NotificationKind == NotificationKind.AdminMsgWithCidery ||
                            NotificationKind== NotificationKind.AdminMsgWithRetailPlace || NotificationKind == NotificationKind.AdminMsgNoCider)
                {
                    return Message;
                }

              // Any kind not matched above shows an empty string.
              return "";
            }


        }

        public string DetailsToDisplay
        {
            get
            {
                // A cidery takes precedence over a cider when both are set. A cider shows as "name
                // from cidery", and with neither set the result is an empty string.
                if (Cidery != null) return Cidery.Name;
                else if (Cider == null) return "";
                else return Cider.Name + " from " + Cider.CideryName;
            }


        }
    }
}
