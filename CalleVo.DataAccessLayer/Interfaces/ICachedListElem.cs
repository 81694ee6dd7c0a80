namespace CalleVo.DataAccessLayer.Interfaces
{
    // An element of a cached list, found by its id
    public interface ICachedListElem
    {
        /// <summary>
        /// Incremental entries are matched to cached ones by this id.
        /// </summary>
        int Id { get; }
    }
}
