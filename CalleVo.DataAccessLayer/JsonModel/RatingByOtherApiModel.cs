using System.Threading.Tasks;
using Newtonsoft.Json;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.JsonModel
{
    // The rating of a cider by a user the current user follows
    public class RatingByOtherApiModel : IListGroup
    {
        public string Username { get; set; }
        public int UserScore { get; set; }
        public decimal Rating { get; set; }
        public WebApiLinkModel UserProfile { get; set; }

        /// <summary>
        /// A rating of zero or below counts as not rated.
        /// </summary>
        [JsonIgnore]
        public bool IsUserRated => Rating > decimal.Zero;

        /// <summary>
        /// Returns the repository's status as is.
        /// </summary>
        public async Task<CEStatus<PublicProfile>> GetUserProfile(IDataRepository data)
        {
            return await data.GetPublicProfileAsync(UserProfile).ConfigureAwait(false);
        }
    }
}
