using System;
using System.IO;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Interfaces;
using CalleVo.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CalleVo.Infrastructure
{
    /// <summary>
    /// Takes or picks a photo of a cider or of the user and uploads it. The platform's file pick stands in for the camera
    /// and the gallery. The photo is kept as the app's in-progress picture until it is uploaded: if the app stops before
    /// that, LoginPageWithUserCredentials offers it again at the next start (PhotoConfirmPage).
    /// </summary>
    public class PhotoOptions : IPhotoOptions
    {
        public async Task<bool> TakeOrChoosePicture(Page page, IDataRepository data, Cider cider, PublicProfile profile, string type, bool useCamera = false)
        {
            var local = DependencyService.Get<ILocalFile>();
            // LoginPageWithUserCredentials reads a cider's id after the last '_' of the picture's name
            string picture = local.GetUniquePictureName("pictures", type, type == "cider" ? "_" + cider.CiderId : ".jpg");
            // A blank result means the pick was cancelled, and nothing is saved.
            string pickedFile = await PlatformHost.Current.PickFile(useCamera ? "Take a photo" : "Choose a photo");
            if (string.IsNullOrWhiteSpace(pickedFile))
                return false;
            if (!File.Exists(pickedFile))
            {
                await page.DisplayAlert("Photo not found", "There is no photo at " + pickedFile + ".", "Ok");
                return false;
            }
            // The copy is saved and recorded before the upload, so an interrupted upload can be
            // offered again at the next start.
            File.Copy(pickedFile, local.GetFullPathToPicture(picture), true);
            App.SetInProgressPicture(picture, type);
            await Application.Current.SavePropertiesAsync();

            // The bytes come from the picked file, not the copy. A file that is neither JPEG nor
            // PNG gives null.
            var imageData = DependencyService.Get<IImageResizer>().ResizeImage(File.ReadAllBytes(pickedFile), 1200, out float width, out float height);
            if (imageData == null)
            {
                // Clears the record so this picture is not offered at the next start; the copied
                // file stays on disk.
                App.SetInProgressPicture(null, null);
                await page.DisplayAlert("Not a photo", "Please choose a JPEG or PNG photo.", "Ok");
                return false;
            }
            // Any type other than cider uploads a profile image.
            if (type == "cider")
                await data.UploadImage(await cider.GetDetailsAsync(nameof(PhotoOptions)), imageData);
            else
                await data.UploadNewProfileImage(imageData);
            // Cleared only after the upload returns. If the upload throws, the picture stays
            // recorded for the next start.
            App.SetInProgressPicture(null, null);
            await Application.Current.SavePropertiesAsync();
            await page.DisplayAlert("Success", "Your photo was uploaded.", "Ok");
            return true;
        }
    }
}
