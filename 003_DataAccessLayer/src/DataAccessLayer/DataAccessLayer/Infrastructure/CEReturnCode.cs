namespace CalleVo.DataAccessLayer.Infrastructure
{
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
        CideryExists,
        DataNotFound,
        InvalidURL,
        NULL_RESPONSE,
        SecureAPIFailure,
        Success,
        UserDoesntExist,
        UserNameConflict,
        httpConflict
    }
}
