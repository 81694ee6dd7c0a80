/*
 * Response shapes for review edits and new reviews; the add response uses lowercase JSON names.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class EditReviewResponseApiModel
    {
        public RecentActivity ActivityUpdate { get; set; }
        public string CiderUrl { get; set; }
    }

    public class AddReviewResponseModel
    {
        public bool success { get; set; }
        public string ciderurl { get; set; }
    }
}
