using System;
using Newtonsoft.Json;

namespace DataAccessLayer.JsonModel
{
    /// <summary>
    /// Null CiderId, Latitude, Longitude and When are left out of the JSON entirely, while the
    /// other members are always written. HasCoords is set independently of the coordinates, so
    /// whoever fills this model must keep it in step with Latitude and Longitude.
    /// </summary>
    public class CheckInModel
    {
        /// <summary>
        /// The value identifying the cidery
        /// </summary>
        public string LocId { get; set; }

        /// <summary>
        /// The type of value to expect in LocId
        /// </summary>
        public string LocKind { get; set; }

        /// <summary>
        /// The value identifying a given beverage
        /// </summary>
        [JsonProperty (NullValueHandling = NullValueHandling.Ignore)]
        public int? CiderId { get; set; }

        /// <summary>
        /// Indicates if the following properties are populated
        /// </summary>
        public bool HasCoords { get; set; }

        /// <summary>
        /// The location's latitude
        /// </summary>
        [JsonProperty (NullValueHandling = NullValueHandling.Ignore)]
        public double? Latitude { get; set; }

        /// <summary>
        /// The location's longitude
        /// </summary>
        [JsonProperty (NullValueHandling = NullValueHandling.Ignore)]
        public double? Longitude { get; set; }

        /// <summary>
        /// When this check-in took place
        /// </summary>
        [JsonProperty (NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? When { get; set; }

        /// <summary>
        /// Indicates if this check-in will be broadcast on the appropriate public feed
        /// </summary>
        public bool PostActivity { get; set; }
    }
}
