/*
 * Describes one cider category: its id, its position in lists, its name and description, and
 * whether it has details, whose text is in DetailsInfo.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public class CiderCategory
    {
        public int CategoryId { get; set; }

        public int DisplayOrder { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool HasCategoryDetails { get; set; }

        public string DetailsInfo { get; set; }
    }
}
