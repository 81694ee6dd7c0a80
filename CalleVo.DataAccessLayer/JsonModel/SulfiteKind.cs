/*
 * Sulfite status; Unknown is 0, the value of any unset field.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    public enum SulfiteKind
    {
        Unknown, 
        Sulfites, 
        NoSulfites
    }
}
