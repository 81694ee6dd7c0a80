/*
 * Collects one taste property for display: its id and rater level, the average and user values
 * with their description texts, and related Ratings and MoreCiderDetails objects.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class CiderTastePropertyObject
    {
        public string Taste { get; set; }

        public int PropertyID { get; set; }

        public int RaterLevel { get; set; }

        public string AvgTasteDesc { get; set; }

        public string UserTasteDesc { get; set; }

        public string Description { get; set; }

        public decimal TasteAvg { get; set; }

        public decimal Rating { get; set; }

        public Ratings AvgRating { get; set; }

        public Ratings UserRating { get; set; }

        public MoreCiderDetails MoreCiderDetails { get; set; }
    }
}
