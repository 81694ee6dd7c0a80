/*
 * Holds one cider review as read from JSON, with only its text, up-vote count and the user's vote
 * raising change notifications through ViewModelBase's SetMonitoredProperty, while the other
 * fields are plain. The JsonIgnore properties are computed on the client for display: a location
 * label, a formatted date, whether the current user wrote the review, and the text's column span.
 * CurrentUserId has to be set by the client first, because IsReviewByCurrentUser stays false while
 * it is 0. GetReviewerProfile hands ReviewerLink to the data repository to load the reviewer's
 * PublicProfile.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.DataAccessLayer.PublicModel
{
    /// <summary>
    /// A review of a cider. The votes change optimistically on the client, so they signal their changes.
    /// </summary>
    public class Review : ViewModelBase, IListGroup
    {
        int _upVotes;
        int _userVote;
        string _reviewText;

        public int ReviewId { get; set; }
        public int CiderId { get; set; }
        public string CiderName { get; set; }
        public int ReviewerId { get; set; }
        public string ReviewerName { get; set; }
        public int ReviewerScore { get; set; }
        public int ReviewerBadgetCount { get; set; }
        public decimal ReviewerRating { get; set; }
        public string ReviewerProfilePic { get; set; }
        public DateTime ReviewDate { get; set; }
        public string Location { get; set; }

        public string ReviewText
        {
            get { return _reviewText; }
            set { SetMonitoredProperty(ref _reviewText, value); }
        }

        public int UpVotes
        {
            get { return _upVotes; }
            set { SetMonitoredProperty(ref _upVotes, value); }
        }

        // 1 (Vote.VotedLike) when the current user liked the review
        public int UserVote
        {
            get { return _userVote; }
            set { SetMonitoredProperty(ref _userVote, value); }
        }

        // Filled by the client
        [JsonIgnore]
        public int CurrentUserId { get; set; }

        public WebApiLinkModel ReviewerLink { get; set; }
        public WebApiLinkModel ReadReviewLink { get; set; }
        public WebApiLinkModel UpdateReviewLink { get; set; }
        public WebApiLinkModel DeleteReviewLink { get; set; }
        public WebApiLinkModel ReviewVoteLink { get; set; }
        public WebApiLinkModel ReportToAdminLink { get; set; }

        [JsonIgnore]
        public bool HasLocation => !string.IsNullOrWhiteSpace(Location);
        /// <summary>
        /// Empty rather than null when there is no location, so a bound label shows nothing.
        /// </summary>
        [JsonIgnore]
        public string LocationString => HasLocation ? "Found at " + Location : "";
        /// <summary>
        /// Day with no leading zero, the current culture's short month name and a four-digit year.
        /// </summary>
        [JsonIgnore]
        public string ReviewDateString => ReviewDate.ToString("d MMM yyyy");
        /// <summary>
        /// The CurrentUserId check keeps a review whose ReviewerId is 0 from matching a client that
        /// has not filled CurrentUserId.
        /// </summary>
        [JsonIgnore]
        public bool IsReviewByCurrentUser => CurrentUserId != 0 && ReviewerId == CurrentUserId;
        // The edit icon takes the last column of the current user's review
        [JsonIgnore]
        public int ReviewTextColumnSpan => IsReviewByCurrentUser ? 1 : 2;

        public async Task<CEStatus<PublicProfile>> GetReviewerProfile(IDataRepository data)
        {
            return await data.GetPublicProfileAsync(ReviewerLink).ConfigureAwait(false);
        }
    }
}
