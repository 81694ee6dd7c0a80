/*
 * Answer to a cidery edit: the service's message, the updated list entry and the details.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class EditCideryResponseModel
    {
        public string Message { get; set; }
        public CideryListEntryModel Basic { get; set; }
        public MoreCideryInfoObject Details { get; set; }
    }
}
