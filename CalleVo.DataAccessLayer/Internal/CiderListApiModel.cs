/*
 * Plain data holder for a cider list, with its URL templates, entries and lists of ids. The
 * constructor gives four of the lists empty instances, while Ciders and TopRatedLists start out
 * null.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using System;
using System.Collections.Generic;

namespace CalleVo.DataAccessLayer.Internal
{
    public class CiderListApiModel : ICachedList
    {
        public CiderListApiModel()
        {
            Ratings = new List<CiderRatingListEntryModel>();
            RemoveFromList = new List<int>();
            WishlistCiderIds = new List<int>();
            RecommendedCiderIds = new List<int>();
        }

        public DateTime Timestamp { get; set; }
        public bool IsIncremental { get; set; }
        public string Message { get; set; }

        public string CiderInfoTemplate { get; set; }
        public string CiderReviewsTemplate { get; set; }
        public string CideryInfoTemplate { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays null unless assigned.
        /// </summary>
        public List<CiderListEntryModel> Ciders { get; set; }
        public List<CiderRatingListEntryModel> Ratings { get; set; }
        public List<int> RemoveFromList { get; set; }
        public List<int> WishlistCiderIds { get; set; }
        public List<int> RecommendedCiderIds { get; set; }
        public List<TopRatedList> TopRatedLists { get; set; }
    }

    /// <summary>
    /// A labelled list of cider ids; IsDefault marks one list among several.
    /// </summary>
    public class TopRatedList
    {
        public bool IsDefault { get; set; }
        public string Label { get; set; }
        public List<int> CiderIds { get; set; }
    }
}
