/*
 * Shows an EditCideryContentView for an existing cidery, optionally limited to its shipping
 * information, inside the base page's activity-indicator content. Instances come only from
 * CreatePage, which awaits the cidery's details before the private constructor runs.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using CalleVo.Views.CideryViews;
using CalleVo.DataAccessLayer.JsonModel;
using System;
using System.Threading.Tasks;
using CalleVo.Pages.NewVersion;
using Xamarin.Forms;
using NavPage = Xamarin.Forms.NavigationPage;

namespace CalleVo.Pages.CideryPages
{
    public class EditCideryPage : ContentPageBase
    {
        

        #region Constructor
        private EditCideryPage(Cidery cidery, MoreCideryInfoObject details, IDataRepository data, bool editShippingInfoOnly) : base("EditCideryPage", data)
        {
            EditCideryContentView contentView = EditCideryContentView.CreateView(cidery, details, data, this, editShippingInfoOnly);
            SetContentWithActivityIndicator(contentView, false);
        }
        #endregion

        #region Create Page

        public static async Task<EditCideryPage> CreatePage(Cidery cidery, IDataRepository data, bool editShippingInfoOnly = false)
        {
            // The details are requested with only this page's name, so any other parameter of
            // GetDetailsAsync keeps its default.
            var details = await cidery.GetDetailsAsync("EditCideryPage");
            return new EditCideryPage(cidery, details, data, editShippingInfoOnly);
        }

        #endregion
    }
}
