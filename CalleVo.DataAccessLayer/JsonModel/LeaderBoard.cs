using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.JsonModel
{
    // The leaderboard (urlLeaders), also the answer to a personal leaderboard update
    public class LeaderBoard
    {
        public bool success { get; set; }
        public int kind { get; set; }
        /// <summary>
        /// Both lists start empty, so a reply that omits them leaves empty lists rather than null.
        /// </summary>
        public List<Leader> entries { get; set; } = new List<Leader>();
        public List<Leader> personal { get; set; } = new List<Leader>();
    }
}
