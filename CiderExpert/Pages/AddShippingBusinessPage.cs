/*
 * Builds a page whose content is an AddShippingBusinessContentView shown with an activity
 * indicator, either empty or filled from an existing Location; both constructors are private, so
 * callers must use the static CreatePage overloads.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using CalleVo.Views.BusinessViews;
using Xamarin.Forms;

namespace CalleVo.Pages
{
    public class AddShippingBusinessPage : ContentPageBase
    {
        private AddShippingBusinessPage(IDataRepository data):base("AddShippingBusinessPage",data)
        {
            var addShippingBusinessContentView = new AddShippingBusinessContentView(data,this);
            SetContentWithActivityIndicator(addShippingBusinessContentView, false);
        }

        /// <summary>
        /// The Location and editShippingInfoOnly go to the content view unchanged, and that view
        /// alone decides what the flag means.
        /// </summary>
        private AddShippingBusinessPage(IDataRepository data, Location onlineRetailer,bool editShippingInfoOnly) : base("AddShippingBusinessPage", data)
        {
            var addShippingBusinessContentView = new AddShippingBusinessContentView(data,onlineRetailer,this,editShippingInfoOnly);
            SetContentWithActivityIndicator(addShippingBusinessContentView, false);
        }
        public static AddShippingBusinessPage CreatePage(IDataRepository data)
        {
            return new AddShippingBusinessPage(data);
        }
        /// <summary>
        /// The Location comes first here but after the repository in the constructor, so keep the
        /// two argument orders in mind when editing either.
        /// </summary>
        public static AddShippingBusinessPage CreatePage(Location onlineRetailer, IDataRepository data, bool editShippingInfoOnly)
        {
            return new AddShippingBusinessPage(data, onlineRetailer, editShippingInfoOnly);
        }
    }
}
