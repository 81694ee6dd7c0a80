/*
 * Lets the user replace their profile picture, either through a platform photo service that takes
 * or picks an image, or from a gallery of default pictures. The Done tap and the gallery's
 * callback both close the enclosing modal page through PopPage, which pops only when that page is
 * topmost in the modal stack.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading;
using CalleVo;
using CalleVo.DataAccessLayer;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Interfaces;
using CalleVo.Pages;
using Sentry;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Pages.Account
{
    public partial class EditProfilePictureView : ScrollView
    {
        private readonly EditProfilePicturePage _enclosingPage;

        public EditProfilePictureView(IDataRepository data, PublicProfile profile, System.Collections.Generic.IEnumerable<string> defaultProfilePictures, EditProfilePicturePage enclosingPage)
        {
            _enclosingPage = enclosingPage;
            InitializeComponent();

            // Both buttons make the same call; the final flag is true for taking a photo and false
            // for picking one.
            TakePhoto.Clicked += async (sender, e) => await DependencyService.Get<IPhotoOptions>().TakeOrChoosePicture(enclosingPage, data, null, profile, "user", true);
            PickPhoto.Clicked += async (sender, e) => await DependencyService.Get<IPhotoOptions>().TakeOrChoosePicture(enclosingPage, data, null, profile, "user", false);
            var tap = new TapGestureRecognizer();
            tap.Tapped += async (sender, e) => await PopPage();
            DoneBtn.GestureRecognizers.Add(tap);

            // The gallery gets a close callback and goes in column 0, row 3 of MainLayout.
            PictureGallery pictureGallery = new PictureGallery(_enclosingPage, defaultProfilePictures, data, 
                () => PopPage());
            MainLayout.Children.Add(pictureGallery, 0, 3);
        }

        private async Task PopPage()
        {
            // Popping only when the enclosing page is on top keeps a second trigger from closing
            // some other modal page.
            var topOfStack = _enclosingPage.Navigation.ModalStack.LastOrDefault();
            if (topOfStack == _enclosingPage)
                await _enclosingPage.Navigation.PopModalAsync();
        }
    }
}
