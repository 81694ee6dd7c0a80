using System;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Interfaces;
using Xamarin.Forms;

namespace CalleVo
{
    /// <summary>
    /// The page that hosts a list: its cells navigate, alert and report through it.
    /// </summary>
    public interface IListContainer
    {
        Task PushAsync(Page page);
        Task DisplayAlert(string title, string message, string cancel);
        void ReportException(string name, Exception ex, ErrorSeverity severity = ErrorSeverity.Error);
        void StartActivityIndicator();
        void StopActivityIndicator();
        /// <summary>
        /// True when the caller now holds the tap lock; a caller that gets true must call
        /// ReleaseTapLock when it is done.
        /// </summary>
        bool AcquireTapLock();
        void ReleaseTapLock();
    }
}
