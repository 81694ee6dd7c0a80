/*
 * Filters ciders, cideries, menu items and retailers by name, ignoring case. Terms splits a query
 * on spaces, and Matches requires every term to appear in at least one of the given names. The
 * in-memory overloads copy their results with ToList. The async overloads send the terms to the
 * repository and treat a failed result as an empty list. FilterCidersAndCideries runs the cidery
 * search and then the cider search, and the retailer filter hands its cideries and retailers to an
 * OnlineRetailerListGroup through UpdateFullList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo
{
    // The modes of the shared search view (SearchPageContentView).
    public enum SearcPageKind
    {
        SearchCiderAndCideries,
        SearchCiderForMerging,
        SearchCideryForMerging,
        SearchCideryForEditing
    }

    /// <summary>
    /// The ciders and the cideries that a name search found, as one list.
    /// </summary>
    public class UnionedFilteredCollection<T> : BaseObservableCollection<T>
    {
        public UnionedFilteredCollection(IEnumerable<T> items) : base(items)
        {
        }
    }

    /// <summary>
    /// Name search: every word of the query must be part of the name (or of the cidery's name), case ignored.
    /// </summary>
    public static class SearchUtils
    {
        // A query with a digit can match differently when it grows, so an earlier result is not narrowed.
        public static bool ContainsDigit(string query)
        {
            // A null query gives false.
            return query != null && query.Any(char.IsDigit);
        }

        private static string[] Terms(string query)
        {
            // A null query becomes empty, and runs of spaces give no empty terms, so "dry  cider"
            // gives ["dry", "cider"]; tabs are not separators and stay inside a term.
            return (query ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool Matches(string query, params string[] names)
        {
            // All over zero terms is true, so an empty or all-space query matches everything;
            // "apple farm" matches Name "Apple Reserve" with CideryName "Old Farm", since each
            // term hits one of the names; null names never match.
            return Terms(query).All(term => names.Any(name => name != null && name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        public static IEnumerable<Cider> FilterCiders(string query, IEnumerable<Cider> ciders)
        {
            // ToList fixes the result at once, so later enumerations don't run the filter again
            // over a source that may have changed.
            return ciders.Where(c => Matches(query, c.Name, c.CideryName)).ToList();
        }

        public static IEnumerable<IDisplayCider> FilterCiders(string query, IEnumerable<IDisplayCider> ciders)
        {
            return ciders.Where(c => Matches(query, c.Name, c.CideryName)).ToList();
        }

        public static IEnumerable<TasteMenuItem> FilterTasteMenus(string query, IEnumerable<TasteMenuItem> items)
        {
            // An item without a Cider has only null names, so it matches only an empty query.
            return items.Where(i => Matches(query, i.Cider?.Name, i.Cider?.CideryName)).ToList();
        }

        public static IEnumerable<IListGroup> FilterCideryListGroup(string query, IEnumerable<IListGroup> ciders)
        {
            // Only Cider entries are tested, and only against Name; every other group entry is
            // kept whatever the query.
            return ciders.Where(c => !(c is Cider cider) || Matches(query, cider.Name)).ToList();
        }

        public static async Task<BaseObservableCollection<Cider>> FilterCiders(string query, IDataRepository data)
        {
            var found = await data.GetFilteredListOfCidersAsync(Terms(query));
            // A failed lookup gives an empty collection, not an exception.
            return new BaseObservableCollection<Cider>(found.Succeeded ? found.Result : new Cider[0]);
        }

        public static async Task<BaseObservableCollection<Cidery>> FilterCideries(string query, IDataRepository data)
        {
            var found = await data.GetFilteredListOfCideriesAsync(Terms(query));
            return new BaseObservableCollection<Cidery>(found.Succeeded ? found.Result : new Cidery[0]);
        }

        // The cideries first, then the ciders.
        public static async Task<UnionedFilteredCollection<object>> FilterCidersAndCideries(string query, IDataRepository data)
        {
            // The two lookups run one after the other, and this order puts the cideries first in
            // the result.
            var cideries = await FilterCideries(query, data);
            var ciders = await FilterCiders(query, data);
            return new UnionedFilteredCollection<object>(cideries.Cast<object>().Concat(ciders));
        }

        public static async Task FilterRetailerList(string query, IDataRepository data, List<RetailerApiModel> retailers, OnlineRetailerListGroup result)
        {
            var cideries = await FilterCideries(query, data);
            // The cideries the server returns are kept only if their Name also matches the query
            // here.
            FilterRetailerList(query, cideries.ToList(), retailers, result);
        }

        public static void FilterRetailerList(string query, List<Cidery> cideries, List<RetailerApiModel> retailers, OnlineRetailerListGroup result)
        {
            // A null list counts as empty, and the group receives both filtered lists in one call.
            result.UpdateFullList((cideries ?? new List<Cidery>()).Where(c => Matches(query, c.Name)).ToList(),
                (retailers ?? new List<RetailerApiModel>()).Where(r => Matches(query, r.Name)).ToList());
        }
    }
}
