namespace CalleVo.DataAccessLayer.JsonModel
{
    // The rating of one taste property (PropertyId 100 is the star rating)
    public class Ratings
    {
        public int PropertyId { get; set; }
        /// <summary>
        /// RatingDesc is the text form of this rating, as the JSON carries it.
        /// </summary>
        public decimal Rating { get; set; }
        public string RatingDesc { get; set; }
    }
}
