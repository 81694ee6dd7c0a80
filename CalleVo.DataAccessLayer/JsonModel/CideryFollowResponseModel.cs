/*
 * Carries a cidery's follower count back as a single number.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class CideryFollowResponseModel
    {
        public int NumFollowers { get; set; }
    }
}
