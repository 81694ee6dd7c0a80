/*
 * Kinds of feedback passed to IDataRepository.SendRecommendationFeedback; None is 0, the default.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public enum FeedbackKind
    {
        None,
        NotInterested,
        NotAvailableNearMe,
        NotAvailableAnymore,
        NotAvailable,
        Disliked
    }
}
