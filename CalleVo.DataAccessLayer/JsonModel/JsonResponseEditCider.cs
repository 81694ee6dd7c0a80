/*
 * Answer to a cider edit: the service's message and the refreshed details.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class JsonResponseEditCider
    {
        public string message { get; set; }
        public MoreCiderDetails details { get; set; }
    }
}
