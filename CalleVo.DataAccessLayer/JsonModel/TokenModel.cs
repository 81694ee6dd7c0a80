namespace CalleVo.DataAccessLayer.JsonModel
{
    /// <summary>
    /// Implements the JSON token structure returned when
    /// the user requests a service token to access the CalleVo API.
    /// </summary>
    public sealed class TokenModel
    {
        /// <summary>
        /// The names mirror the snake_case JSON keys. Renaming them stops these fields from being
        /// read.
        /// </summary>
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public string error { get; set; }
        public string error_description { get; set; }
    }
}
