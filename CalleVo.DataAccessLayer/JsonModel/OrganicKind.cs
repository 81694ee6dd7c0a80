namespace CalleVo.DataAccessLayer.JsonModel
{
    /// <summary>
    /// Values are implicit, 0 to 3; inserting a member renumbers those after it.
    /// </summary>
    public enum OrganicKind
    {
        Unknown, // start UNKNWN, so forms init init shipping attribute values to neutral, and track if the user has provided values
        Organic,
        PartialOrganic,
        NotOrganic
    }
}
