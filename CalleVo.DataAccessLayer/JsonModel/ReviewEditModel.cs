/*
 * Request body for editing a review: the review text, optional coordinates, and optional location
 * tagging options that are left out when unset.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    using Newtonsoft.Json;

    /// <summary>
    /// Model for editing a review.
    /// </summary>
    public class ReviewEditModel
    {
        public string Text { set; get; }
        public float? Lat { set; get; }
        public float? Lng { set; get; }
        /// <summary>
        /// These four members are dropped from the JSON when null, whereas Text, Lat and Lng are
        /// always written, as null if unset.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string LocId { set; get; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string LocKind { set; get; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? TagLocWithReview { set; get; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? OverrideLocationOnEdit { set; get; }
    }
}
