/*
 * Answer to a merge request; it carries only the service's message.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class MergeResponseModel
    {
        public string Message { get; set; }
    }
}
