using System;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using Xamarin.Forms;

namespace CalleVo.Interfaces
{
    /// <summary>
    /// The page that hosts a cider list view.
    /// </summary>
    public interface ICiderListContainerPage
    {
        Task DisplayAlert(string title, string message, string cancel);
        void StartActivityIndicator();
        void StopActivityIndicator();
        void ReportException(string name, Exception ex, ErrorSeverity severity = ErrorSeverity.Error);
    }

    /// <summary>
    /// The page that hosts review and rating cells: they navigate, alert and refresh the reviews through it.
    /// </summary>
    public interface IReviewListContainerPage
    {
        /// <summary>
        /// Callers pair a true result with ReleaseTapLock, as LocationDetailsPage does in a finally
        /// block.
        /// </summary>
        bool AcquireTapLock();
        void ReleaseTapLock();
        void StartActivityIndicator();
        void StopActivityIndicator();
        Task PushAsync(Page page);
        Task PushModalAsync(Page page);
        void RefreshNoLoad();
        Task Refresh();
        Task DisplayAlert(string title, string message, string cancel);
        /// <summary>
        /// Like Page.DisplayAlert with two buttons, this resolves to true when the accept button is
        /// chosen.
        /// </summary>
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
    }

    /// <summary>
    /// Takes or picks a photo of a cider ("cider") or of the user ("user") and uploads it (a platform service).
    /// </summary>
    public interface IPhotoOptions
    {
        /// <summary>
        /// type is "cider" or "user". useCamera chooses between taking a new photo and picking an
        /// existing one.
        /// </summary>
        Task<bool> TakeOrChoosePicture(Page page, IDataRepository data, Cider cider, PublicProfile profile, string type, bool useCamera = false);
    }
}
