/*
 * Shows an EditCideryContentView built without an existing cidery, wrapped in the base page's
 * activity-indicator content. Because the constructor is private, CreatePage is the only way to
 * get an instance.
 */
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using CalleVo.Views;
using CalleVo.Views.CideryViews;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using CalleVo.DataAccessLayer.Interfaces;

namespace CalleVo.Pages.CideryPages
{
    public class AddCideryPage : ContentPageBase
    {
        private AddCideryPage(IDataRepository data) : base("AddCiderPage", data)
        {
            EditCideryContentView contentView = EditCideryContentView.CreateView(data, this);
            SetContentWithActivityIndicator(contentView, false);
        }


        public static AddCideryPage CreatePage(IDataRepository data)
        {
            return new AddCideryPage( data);
        }

        
    }
}
