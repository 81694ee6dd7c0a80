namespace CalleVo.DataAccessLayer.JsonModel
{
    /// <summary>
    /// This is the object the Register API sends back to the client
    /// to indicate the result of the user registration process.
    /// </summary>
    public class RegisterApiResponseModel
    {
        /// <summary>
        /// Members have no explicit values, so each takes its position as its number (Success = 0).
        /// Reordering or inserting members changes the codes.
        /// </summary>
        public enum RespKind
        {
            Success,
            TooYoung,
            BadUsername,
            BadPassword,
            BadEmail,
            EmailAlreadyUsed,
            BannedEmail,
            UsernameAlreadyUsed,
            Fail
        }

        public RespKind Code { set; get; }
        public string ErrorMessage { set; get; }
    }
}
