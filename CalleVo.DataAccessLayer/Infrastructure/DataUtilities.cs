using System;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    public static class DataUtilities
    {
        // a list fetched less than this long ago is still fresh
        static readonly TimeSpan ListRefreshInterval = TimeSpan.FromSeconds(30);

        /// <summary>
        /// lastRefresh must be UTC. For example, 31 s ago returns true and exactly 30 s returns
        /// false.
        /// </summary>
        public static bool ShouldRefreshList(DateTime lastRefresh)
        {
            return DateTime.UtcNow - lastRefresh > ListRefreshInterval;
        }

        public static class LocationTrackerUpdateConstants
        {
            // both in milliseconds
            public const int MinTimeForChange = 60000;
            public const int MSecForGPSInitialCooldown = 2000;
        }
    }
}
