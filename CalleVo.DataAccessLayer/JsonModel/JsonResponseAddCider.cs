/*
 * Answer to adding a cider: the new id, a link, and the cider's list entry and details.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class JsonResponseAddCider
    {
        public int ciderId { get; set; }
        public string link { get; set; }
        public CiderListEntryModel basicInfo { get; set; }
        public MoreCiderDetails details { get; set; }
    }
}
