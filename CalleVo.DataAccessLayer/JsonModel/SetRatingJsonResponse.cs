namespace CalleVo.DataAccessLayer.JsonModel
{
    using Newtonsoft.Json;

    /// <summary>
    /// The cider page rating section makes a call of this form and receives
    /// one of these responses.
    /// </summary>
    public class SetRatingJsonResponse
    {
        public bool success { get; set; }
        public decimal newAverage { get; set; }
        public string newDesc { get; set; }
        public string newUserDesc { get; set; }

        /// <summary>
        /// This is excluded from JSON, so deserialization never fills it. It has to be set in code
        /// after parsing.
        /// </summary>
        [JsonIgnore]
        public int NumberOfUserRatedCiders { get; set; }
    }

    /// <summary>
    /// Wrap the JSON response for a cleaner interface to using in the App.
    /// </summary>
    public class SetRatingResult
    {
        public bool Success { get; set; }
        public int UserRatedCiderCount { get; set; }
        public decimal NewRatingAvg { get; set; }
    }
}
