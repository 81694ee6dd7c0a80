namespace CalleVo.DataAccessLayer.JsonModel
{
    using System.Collections.Generic;

    /// <summary>
    /// A collection of activity feed items.
    /// </summary>
    public class RecentActivityFeed
    {
        /// <summary>
        /// Incremental feeds should just be overlaid on top of existing
        /// cached data we have.  Non-incremental feeds entirely replace the
        /// cached data, and allow for removal of old items.
        /// </summary>
        public bool IsIncremental { get; set; }

        /// <summary>
        /// The overall list of feed items.
        /// </summary>
        public List<RecentActivity> NewEvents { get; set; } = new List<RecentActivity>();

        /// <summary>
        /// A list of update events - they will apply to existing feed items.
        /// </summary>
        public List<RecentActivity> UpdatedEvents { get; set; } = new List<RecentActivity>();

        /// <summary>
        /// A list of feed item ids that have been removed from the overall list of events.
        /// </summary>
        /// <value>The removed events.</value>
        public IEnumerable<int> RemovedEvents { get; set; } = new int[0];

        /// <summary>
        /// The two vote URL templates are kept as plain strings. Nothing in this class fills them
        /// in.
        /// </summary>
        public string ReviewUpVoteUrlTemplate { get; set; }
        public string ReviewClearVoteUrlTemplate { get; set; }
        /// <summary>
        /// Unlike the other lists, FeaturedEvents has no initializer, so it stays null when the
        /// JSON leaves it out.
        /// </summary>
        public List<FeaturedActivity> FeaturedEvents { get; set; }
    }
}
