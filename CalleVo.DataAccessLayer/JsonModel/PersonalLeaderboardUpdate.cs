namespace CalleVo.DataAccessLayer.JsonModel
{
    // Adds (action 0) or deletes (action 3) a followed user on the personal leaderboard
    public class PersonalLeaderboardUpdate
    {
        public int action { get; set; }
        public string entry { get; set; }
        /// <summary>
        /// entryId stays 0 when only the user name is known.
        /// </summary>
        public int entryId { get; set; }
    }
}
