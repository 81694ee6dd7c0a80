/*
 * Selectors pick, for each item a Xamarin.Forms list binds, one of the cell templates the selector
 * holds. Each selector builds its templates once, in its constructor or field initializers, and
 * OnSelectTemplate returns those same instances. The template factories capture the repository and
 * page arguments, so every cell a template creates receives them. The type checks decide the cell,
 * and an item that matches no check gets the selector's default cell.
 */
using System;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Pages;
using CalleVo.Pages.NewVersion;
using CalleVo.Views;
using CalleVo.Views.CideryViews;
using Xamarin.Forms;

namespace CalleVo
{
    /// <summary>
    /// The cells of the cider, cidery, menu and activity lists, chosen by the item's type.
    /// </summary>
    public class ListViewDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _cider;
        private readonly DataTemplate _cidery;
        private readonly DataTemplate _tasteMenuItem;
        private readonly DataTemplate _recentActivity;

        /// <summary>
        /// enclosingPage defaults to null and only the activity cells receive it, so a list without
        /// RecentActivity items can leave it out.
        /// </summary>
        public ListViewDataTemplateSelector(IDataRepository data, IListContainer enclosingPage = null)
        {
            // Each factory runs once for every cell the list creates, so cells are separate views
            // that share the captured data repository.
            _cider = new DataTemplate(() => new CiderViewCell(data));
            _cidery = new DataTemplate(() => new CideryListViewCell());
            _tasteMenuItem = new DataTemplate(() => new TasteMenuListViewCell(data));
            _recentActivity = new DataTemplate(() => new RecentActivityCellCideryPage(enclosingPage, data));
        }

        /// <summary>
        /// The checks run in order, and any other item, null included, gets the cider cell.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is Cidery)
                return _cidery;
            if (item is TasteMenuItem)
                return _tasteMenuItem;
            if (item is RecentActivity)
                return _recentActivity;
            return _cider;
        }
    }

    /// <summary>
    /// The cider page's cells: a rating by someone the user follows, or a review.
    /// </summary>
    public class ListViewCiderPageDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _rating;
        private readonly DataTemplate _review;

        /// <summary>
        /// Only the review cells get cider and displayEditReviewLayout; the rating cells get just
        /// the page and the repository.
        /// </summary>
        public ListViewCiderPageDataTemplateSelector(IDataRepository data, Cider cider, CiderPage page, Action displayEditReviewLayout)
        {
            _rating = new DataTemplate(() => new RatingByOthersViewCell(page, data));
            _review = new DataTemplate(() => new ReviewCellCiderPagePublicUser(data, cider, page, displayEditReviewLayout, true));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any item that is not a RatingByOtherApiModel, null included, gets the review cell.
            return item is RatingByOtherApiModel ? _rating : _review;
        }
    }

    /// <summary>
    /// The leaderboard's cells: a user the current user follows can be removed from the list.
    /// </summary>
    public class ListViewLeaderBoardDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _leader;
        private readonly DataTemplate _personalLeader;

        public ListViewLeaderBoardDataTemplateSelector(IListContainer enclosingPage, IDataRepository data)
        {
            _leader = new DataTemplate(() => new LeaderViewCell(enclosingPage, data));
            _personalLeader = new DataTemplate(() => new PersonalLeaderViewCell(enclosingPage, data));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A Leader whose onPersonalBoard is false, or any item that is not a Leader, gets the
            // plain leader cell.
            return item is Leader leader && leader.onPersonalBoard ? _personalLeader : _leader;
        }
    }

    /// <summary>
    /// The place search's cells: a place, or a cidery.
    /// </summary>
    public class ListViewLocationSearchTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// These cells take no arguments, so the templates are field initializers and the selector
        /// needs no constructor.
        /// </summary>
        private readonly DataTemplate _location = new DataTemplate(() => new LocationCell());
        private readonly DataTemplate _cidery = new DataTemplate(() => new CideryListViewCell());

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Every item that is not a Cidery, such as a place result, gets the location cell.
            return item is Cidery ? _cidery : _location;
        }
    }

    /// <summary>
    /// The shipping search's cells: a cidery, or an online retailer (its name and tagline).
    /// </summary>
    public class ListViewShippingBusinessDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _cidery = new DataTemplate(() => new CideryListViewCell());
        /// <summary>
        /// The plain TextCell binds by property name against whatever BindingContext it gets, so an
        /// item without Name or Tagline shows empty text.
        /// </summary>
        private readonly DataTemplate _retailer = new DataTemplate(() =>
        {
            var cell = new TextCell();
            cell.SetBinding(TextCell.TextProperty, nameof(RetailerApiModel.Name));
            cell.SetBinding(TextCell.DetailProperty, nameof(RetailerApiModel.Tagline));
            return cell;
        });

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any item that is not a Cidery falls to the retailer cell.
            return item is Cidery ? _cidery : _retailer;
        }
    }
}
