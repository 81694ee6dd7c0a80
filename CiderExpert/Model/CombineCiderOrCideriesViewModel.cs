/*
 * Holds a pair of ciders or of cideries to combine, with a title and kind; each Combining flag is
 * true when the first item of its pair is set.
 */
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.Model
{
    public class CombineCiderOrCideriesViewModel
    {
        public string Title { get; set; }
        public string Kind { get; set; }
        public Cider Cider1 { get; set; }
        public Cider Cider2 { get; set; }
        public bool CombiningCiders { get => Cider1 != null; }
        public Cidery Cidery1 { get; set; }
        public Cidery Cidery2 { get; set; }
        public bool CombiningCideries { get => Cidery1 != null; }
    }
}
