/*
 * Keeps the set of review ids the current user has upvoted, and raises OnLike with cider id,
 * review id and direction only when a vote actually changes that set.
 * UserVotedReviews.UpVoteManager is one shared instance, so every user of it sees the same cache.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    public class CurrentUserReviewUpVoteManager
    {
        HashSet<int> ReviewsUpvoted = new HashSet<int>();
        /// <summary>
        /// The handler's Task is not awaited here, so a subscriber's async work runs without the
        /// voter waiting.
        /// </summary>
        public event Func<int, int, bool, Task> OnLike;

        public void AddUpvotedReviews(List<int> reviewIds)
        {
            foreach (var revId in reviewIds)
            {
                ReviewsUpvoted.Add(revId);
            }
        }

        public void UpvoteReview(int reviewId, int ciderId)
        {
            // Repeat upvotes do nothing, so OnLike fires once per real change.
            if (!ReviewsUpvoted.Contains(reviewId))
            {           
                ReviewsUpvoted.Add(reviewId);
                UpdateUpvoteOnCider(ciderId, reviewId, true);
            }
        } 

        public void DownvoteReview(int reviewId, int ciderId)
        {
            if (ReviewsUpvoted.Contains(reviewId))
            {
                ReviewsUpvoted.Remove(reviewId);             
                UpdateUpvoteOnCider(ciderId, reviewId, false);
            }
        }

        public bool IsReviewUpvoted(int reviewId)
        {
            return ReviewsUpvoted.Contains(reviewId);
        }

        private void UpdateUpvoteOnCider(int ciderId, int revId, bool upVote)
        {
            // Argument order is cider first, then review, though the callers pass review first.
            OnLike?.Invoke(ciderId, revId, upVote);
        }

        /// <summary>
        /// The combined condition holds only when the server does not report a like but the local
        /// set does. Then the review is marked liked and its count is raised by one. Example:
        /// UserVote not VotedLike, UpVotes 3, id cached, gives VotedLike and 4. A server like with
        /// no local entry is left as is.
        /// </summary>
        public void UpdateUserVoteandUpVoteOnReviews(List<Review> reviews)
        {
            foreach(Review rev in reviews)
            {
                bool UserHasVotedAndLocalCacheIsOutdated = rev.UserVote == (int)Vote.VotedLike ? !IsReviewUpvoted(rev.ReviewId) : IsReviewUpvoted(rev.ReviewId);
                if (UserHasVotedAndLocalCacheIsOutdated && IsReviewUpvoted(rev.ReviewId))
                {
                    rev.UserVote = (int)Vote.VotedLike;
                    rev.UpVotes = rev.UpVotes + 1;
                }
            }
        }      
    }


    public static class UserVotedReviews
    {
        public static CurrentUserReviewUpVoteManager UpVoteManager = new CurrentUserReviewUpVoteManager();
    }
}
