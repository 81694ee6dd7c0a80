namespace CalleVo.DataAccessLayer.JsonModel
{
    public enum JuiceSourceKind
    {
        Unknown, // start UNKNWN, so forms init init shipping attribute values to neutral, and track if the user has provided values
        OnlyPressed,
        OnlyConcentrate,
        /// <summary>
        /// Mixed is pinned at 20, so adding members after OnlyConcentrate does not shift its value.
        /// </summary>
        Mixed = 20
    }
}
