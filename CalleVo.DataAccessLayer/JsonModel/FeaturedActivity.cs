using System;
using Newtonsoft.Json;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.JsonModel
{
    /// <summary>
    /// A featured event or place of the activity feed. While it runs, users can check in to it.
    /// </summary>
    public class FeaturedActivity : ILocationCheckIn
    {
        /// <summary>
        /// The values are explicit. Changing them changes which numbers in the JSON map to each
        /// kind.
        /// </summary>
        public enum FeaturedKind
        {
            TodaysEvent = 1,
            FeaturedLocation = 2
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public int PlaceId { get; set; }
        public DateTime Expiration { get; set; }
        public DateTime EventStart { get; set; }
        public DateTime EventEnd { get; set; }
        public string TimezoneId { get; set; }
        public string TimezoneName { get; set; }
        public TimeSpan TimezoneOffset { get; set; }
        public Location RetailLocation { get; set; }
        public string CheckinLocKind { get; set; }
        public string CheckinLocId { get; set; }
        public int? SponsorCideryId { get; set; }
        public FeaturedKind Kind { get; set; }
        public WebApiLinkModel MenuLink { get; set; }

        // An event can be checked into while it runs, at its place
        [JsonIgnore]
        public bool CanCheckIn => RetailLocation != null && DateTime.Now >= EventStart && DateTime.Now <= EventEnd;

        /// <summary>
        /// Falls back to the bare Title when there is no retail location.
        /// </summary>
        [JsonIgnore]
        public string DisplayName => RetailLocation == null ? Title : Title + " at " + RetailLocation.DisplayName;

        /// <summary>
        /// Null, not an empty string, when there is no retail location.
        /// </summary>
        [JsonIgnore]
        public string LocationSummary => RetailLocation == null ? null : RetailLocation.DisplayName + ", " + RetailLocation.GetLocationAddressString();
    }
}
