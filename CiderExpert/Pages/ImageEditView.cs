/*
 * Builds a confirm view for a photo's bytes. Upload disables itself, shows the page's activity
 * indicator and sends the bytes as the cider's image or as the profile picture. A failure is
 * reported and shown in an alert. Either way the indicator stops and Application.Current.MainPage
 * becomes nextMainPage. Cancel switches to nextMainPage at once and uploads nothing.
 */
using System;
using System.IO;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using Xamarin.Forms;

namespace CalleVo.Pages
{
    // Resizes and crops a photo (a platform service).
    public interface IImageResizer
    {
        /// <summary>
        /// Implementations return the new bytes and give their dimensions through the out
        /// parameters width and height.
        /// </summary>
        byte[] ResizeImage(byte[] imageData, int maxSize, out float width, out float height);
    }

    /// <summary>
    /// Shows a photo taken before the app restarted; Upload sends it as the cider's or the user's picture, then
    /// (as Cancel does) the app goes on to its main page.
    /// </summary>
    public class ImageEditView : StackLayout
    {
        public ImageEditView(IDataRepository data, Cider cider, PublicProfile profile, int width, int height, byte[] imageData, Page nextMainPage, PhotoConfirmPage page)
        {
            Padding = 10;
            Spacing = 10;
            // The factory opens a new MemoryStream over the same bytes each time the source is
            // read, so the image can be loaded again.
            var image = new Image { Source = ImageSource.FromStream(() => new MemoryStream(imageData)), WidthRequest = width, HeightRequest = height, Aspect = Aspect.AspectFit };
            var title = new Label { Text = cider != null ? "Upload this photo of " + cider.Name + "?" : "Upload this photo as your profile picture?", FontSize = 18 };
            var upload = new Button { Text = "Upload", Style = (Style)Application.Current.Resources["btnStylePrimary"] };
            var cancel = new Button { Text = "Cancel", Style = (Style)Application.Current.Resources["btnStyleSecondary"] };
            upload.Clicked += async (sender, e) =>
            {
                // Disabled so that a second tap cannot start another upload; the button is never
                // re-enabled, since the page is replaced afterwards.
                upload.IsEnabled = false;
                page.StartActivityIndicator();
                try
                {
                    // A non-null cider picks the cider upload, which first fetches the cider's
                    // details; otherwise the bytes become the profile picture.
                    if (cider != null)
                        await data.UploadImage(await cider.GetDetailsAsync(nameof(ImageEditView)), imageData);
                    else
                        await data.UploadNewProfileImage(imageData);
                }
                catch (Exception ex)
                {
                    page.ReportException("PhotoConfirmUploadFailure", ex);
                    await page.DisplayAlert("Upload failed", "The photo could not be uploaded. Please try again later.", "OK");
                }
                // Reached after a success and after a reported failure alike, so the app moves on
                // to nextMainPage in both cases.
                page.StopActivityIndicator();
                Application.Current.MainPage = nextMainPage;
            };
            cancel.Clicked += (sender, e) => Application.Current.MainPage = nextMainPage;
            Children.Add(title);
            Children.Add(image);
            Children.Add(upload);
            Children.Add(cancel);
        }
    }
}
