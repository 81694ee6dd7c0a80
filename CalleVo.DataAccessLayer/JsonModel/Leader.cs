using System.Threading.Tasks;
using Newtonsoft.Json;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.JsonModel
{
    // One entry of the leaderboard; userprofile.TargetId is the user's id
    public class Leader
    {
        /// <summary>
        /// The lowercase names follow the JSON keys of the leaderboard.
        /// </summary>
        public string username { get; set; }
        public WebApiLinkModel userprofile { get; set; }
        public string userprofilepic { get; set; }
        public int score { get; set; }
        public int position { get; set; }
        public int badgecount { get; set; }
        public string medal { get; set; }

        // Set by the client for the users the current user follows
        [JsonIgnore]
        public bool onPersonalBoard { get; set; }

        /// <summary>
        /// Loads this leader's public profile through the userprofile link and returns the
        /// repository's status as is.
        /// </summary>
        public async Task<CEStatus<PublicProfile>> GetUserProfile(IDataRepository data)
        {
            return await data.GetPublicProfileAsync(userprofile).ConfigureAwait(false);
        }
    }
}
