namespace CalleVo.DataAccessLayer.Infrastructure
{
    // The current user's vote on a review (Review.UserVote)
    public enum Vote
    {
        /// <summary>
        /// These values are stored as ints in Review.UserVote, so the numbers must not change.
        /// </summary>
        NotVoted = 0,
        VotedLike = 1
    }
}
