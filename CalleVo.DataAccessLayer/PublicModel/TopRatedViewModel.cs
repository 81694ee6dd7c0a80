/*
 * A labelled, observable cider list for a top-rated view, flagged when it is the default.
 */
using CalleVo.DataAccessLayer.Infrastructure;

namespace CalleVo.DataAccessLayer.PublicModel
{
    public class TopRatedViewModel
    {
        public bool IsDefault { get; set; }
        public string Label { get; set; }
        public BaseObservableCollection<Cider> Ciders { get; set; }
    }
}
