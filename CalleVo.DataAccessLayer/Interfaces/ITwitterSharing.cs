using System.Threading.Tasks;

namespace CalleVo.DataAccessLayer.Interfaces
{
    // Platform service that shares a review to the Twitter app
    public interface ITwitterSharing
    {
        /// <summary>
        /// Check this before offering Tweet to the user.
        /// </summary>
        bool IsTwitterAvailable();
        Task<bool> Tweet(string text, string imagePath, IDataRepository data);
    }
}
