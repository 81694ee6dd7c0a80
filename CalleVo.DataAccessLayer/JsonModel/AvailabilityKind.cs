namespace CalleVo.DataAccessLayer.JsonModel
{
    /// <summary>
    /// Values are implicit, 0 to 4 in order; inserting a member renumbers those after it.
    /// </summary>
    public enum AvailabilityKind
    {
        Unknown, // start UNKNWN, so forms init init shipping attribute values to neutral, and track if the user has provided values
        OnSiteOnly,
        Regional,
        National,
        International
    }
}
