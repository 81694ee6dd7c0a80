/*
 * Hosts the screen for merging one cidery into another, or one cider into another. Each
 * constructor hands both records and the repository to the same content view, which does the merge
 * work.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalleVo.Pages
{
    public class CombineCiderOrCideryPage : Infrastructure.ContentPageBase
    {
        /// <summary>
        /// Both overloads register the same page name with the base page.
        /// </summary>
        public CombineCiderOrCideryPage(Cidery cideryToMerge, Cidery survivingCidery, IDataRepository data) : base("CombineCiderOrCideryPage", data)
        {
            var content = new CombineCiderOrCideryContentView(this, cideryToMerge, survivingCidery, data);
            SetContentWithActivityIndicator(content, false);
        }

        public CombineCiderOrCideryPage(Cider ciderToMerge, Cider survivingCider, IDataRepository data) : base("CombineCiderOrCideryPage", data)
        {
            var content = new CombineCiderOrCideryContentView(this, ciderToMerge, survivingCider, data);
            SetContentWithActivityIndicator(content, false);
        }
    }
}
