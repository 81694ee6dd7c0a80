/*
 * Grouped collections for list views. ListGroup is one observable group with a title and an
 * optional header button, and the managers arrange fixed groups in display order.
 * CiderListsManager and OnlineRetailerListGroup keep the same group objects for their whole life
 * and refill them with Replace, so views bound to those groups stay bound. OnlineRetailerListGroup
 * raises its own Reset after refilling, and its enumeration leaves out empty groups.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo
{
    /// <summary>
    /// One group of a grouped list view: its items, with the Title its header shows.
    /// </summary>
    public class ListGroup<T> : BaseObservableCollection<T>
    {
        public ListGroup(string title, string shortName, BaseObservableCollection<T> items) : base(items)
        {
            Title = title;
            ShortName = shortName;
        }

        public string Title { get; }

        public string ShortName { get; }

        // The group header's button (the cidery page's "add a cider") shows instead of the title
        public string HeaderBtnText { get; set; }

        public bool ShowHeaderBtn { get; set; }

        /// <summary>
        /// The header shows either the button or the title, never both.
        /// </summary>
        public bool ShowTitle => !ShowHeaderBtn;

        public void Replace(IEnumerable<T> items)
        {
            // The contents are swapped in place, so the group keeps its identity and its bindings.
            Clear();
            foreach (var item in items)
                Add(item);
        }
    }

    /// <summary>
    /// The cider page's list: the ratings by people the user follows, then the reviews.
    /// </summary>
    public class CiderListsManager : ObservableCollection<ListGroup<IListGroup>>
    {
        private readonly ListGroup<IListGroup> _ratingsByFriends;
        private readonly ListGroup<IListGroup> _reviews;

        public CiderListsManager(ListGroup<IListGroup> ratingsByFriends, ListGroup<IListGroup> reviews)
        {
            _ratingsByFriends = ratingsByFriends;
            _reviews = reviews;
            Add(ratingsByFriends);
            Add(reviews);
        }

        public IEnumerable<IListGroup> Reviews => _reviews;

        public void UpdateFullList(List<RatingByOtherApiModel> ratingsByFriends, List<Review> reviews)
        {
            // Null lists clear the group. The model lists pass as IListGroup through IEnumerable
            // covariance, so their item types have to implement IListGroup.
            _ratingsByFriends.Replace(ratingsByFriends ?? new List<RatingByOtherApiModel>());
            _reviews.Replace(reviews ?? new List<Review>());
        }
    }

    /// <summary>
    /// The cidery page's list: its ciders, then its recent activity.
    /// </summary>
    public class CideryListsManager : ObservableCollection<ListGroup<IListGroup>>
    {
        public CideryListsManager(MoreCideryInfoObject details, ListGroup<IListGroup> ciders, ListGroup<IListGroup> recentActivity)
        {
            Details = details;
            ciders.HeaderBtnText = "Add Missing Cider";
            // The add-cider button shows only when the details allow the user to add ciders;
            // otherwise the title shows.
            ciders.ShowHeaderBtn = details.UserCanAddCiders;
            Add(ciders);
            Add(recentActivity);
        }

        public MoreCideryInfoObject Details { get; }
    }

    /// <summary>
    /// The shipping search's list: the cideries, then the online retailers.
    /// </summary>
    public class OnlineRetailerListGroup : IEnumerable<ListGroup<ViewModelBase>>, INotifyCollectionChanged
    {
        private readonly ListGroup<ViewModelBase> _cideries;
        private readonly ListGroup<ViewModelBase> _retailers;

        public OnlineRetailerListGroup(ListGroup<ViewModelBase> cideries, ListGroup<ViewModelBase> retailers)
        {
            _cideries = cideries;
            _retailers = retailers;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void UpdateFullList(List<Cidery> cideries, List<RetailerApiModel> retailers)
        {
            _cideries.Replace(cideries ?? new List<Cidery>());
            _retailers.Replace(retailers ?? new List<RetailerApiModel>());
            // A single Reset after both groups are refilled tells a bound view to reread the whole
            // list.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Clear()
        {
            UpdateFullList(null, null);
        }

        public int Count()
        {
            // Counts the items in both groups, not the groups: 3 cideries and 0 retailers give 3.
            return _cideries.Count + _retailers.Count;
        }

        public IEnumerator<ListGroup<ViewModelBase>> GetEnumerator()
        {
            // Empty groups are skipped, so with 3 cideries and no retailers the view gets one
            // group and no empty retailer header.
            return new[] { _cideries, _retailers }.Where(g => g.Count > 0).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
