/*
 * One FAQ entry: its description text and the address it links to.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class FAQEntryModel
    {
        public string Desc { get; set; }
        public string Url { get; set; }
    }
}
