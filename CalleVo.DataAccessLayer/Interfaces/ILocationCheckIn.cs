namespace CalleVo.DataAccessLayer.Interfaces
{
    public interface ILocationCheckIn
    {
        /// <summary>
        /// All members are get-only strings; the place is identified by CheckinLocId, not by
        /// DisplayName.
        /// </summary>
        string DisplayName { get; }
        
        string CheckinLocId { get;  }// hmm, something to uniquely identify the place
        string CheckinLocKind { get; }
    }
}
