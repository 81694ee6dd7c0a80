namespace CalleVo.DataAccessLayer.Infrastructure
{
    /// <summary>
    /// Ok and Success are separate values; HttpResponseToReturnCode gives Ok, never Success.
    /// </summary>
    public enum CEReturnCode
    {
        None,
        Ok,
        Failure,
        NetworkTimeout,
        Conflict,
        BadServerRequest,
        Unauthorized,
        Gone,
        UserNotValidated,
        ProfileRemovedErrorFromServiceCall,
        DataNotFound,
        InvalidURL,
        NULL_RESPONSE,
        SecureAPIFailure,
        Success,
        UserDoesntExist,
        UserNameConflict,
        // the names the app reads for the service's 409 on adding a cider or a cidery
        httpConflict = Conflict,
        /// <summary>
        /// All three names share one value, so any of them matches the others, and ToString may
        /// print any one of them.
        /// </summary>
        CideryExists = Conflict
    }
}
