/*
 * Carries a cidery's like count back as a single number.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class CideryLikeResponseModel
    {
        public int NumLikes { get; set; }
    }
}
