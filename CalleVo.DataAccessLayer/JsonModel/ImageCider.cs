/*
 * One picture of a cider: its id, its large image URL and its default flag.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class ImageCider
    {
        public int Id { get; set; }
        public string LargeUrl { get; set; }
        public bool IsDefault { get; set; }
    }
}
