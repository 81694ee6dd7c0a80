namespace CalleVo.Model
{
    // The state of the cider page's review button.
    public enum ReviewButtonState
    {
        Enabled,
        /// <summary>
        /// The two disabled values differ only in whether the user has already reviewed.
        /// </summary>
        DisabledAndHaveReviewed,
        DisabledAndHaveNotReviewed
    }
}
