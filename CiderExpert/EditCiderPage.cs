/*
 * Builds the screen for editing one cider. CreatePage first loads the category metadata and the
 * cider's details, then constructs the page. The page wraps an EditCiderView in the base class's
 * activity-indicator content. The view is handed the page itself so it can show or hide the
 * spinner through the two public methods. If loading fails, CreatePage reports the exception and
 * returns null, so callers must check for null.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using CalleVo.Infrastructure;
using CalleVo.Pages;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo
{
    public class EditCiderPage : ContentPageBase
    {
        public EditCiderPage(User user, Cider cider, IDataRepository data, MoreCiderDetails ciderDetails, CiderCategoryMetaData categories)
            : base("EditCiderPage", data)
        {
            var addCider = new EditCiderView(user, cider, data, ciderDetails, categories, this);
            // On iOS the page is presented modally over the full screen instead of the platform's
            // default modal style.
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetModalPresentationStyle(UIModalPresentationStyle.OverFullScreen);
            SetContentWithActivityIndicator(addCider);
        }

        public static async Task<EditCiderPage> CreatePage(Cider cider, IDataRepository data)
        {
            EditCiderPage page = null;

            try
            {
                var categories = await data.GetCiderCategoryMetadataAsync(false);
                var ciderDetails = await cider.GetDetailsAsync(nameof(EditCiderPage), false);
                page = new EditCiderPage(data.CurrentUser, cider, data, ciderDetails, categories);
            }
            catch (Exception ex)
            {
                // Any failure while loading data or building the view ends up here and is reported
                // at Development severity.
                data.ReportException($"{nameof(EditCiderPage)}.{nameof(CreatePage)}Failure", ex, ErrorSeverity.Development);
                page = null;
            }
            return page;
        }

        public void StartActivityIndicatorOnPage()
        {
            StartActivityIndicator();
        }

        public void StopActivityIndicatorOnPage()
        {
            StopActivityIndicator();
        }
    }
}
