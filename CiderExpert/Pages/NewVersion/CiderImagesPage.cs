/*
 * Shows a cider's images on a page where the user can make one the default or add a new photo from
 * the device or the camera. One shared semaphore lets only one of these actions run at a time.
 * CreatePage loads the extra images before building the page.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using CalleVo.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalleVo.Pages.NewVersion
{
    public class CiderImagesPage : ContentPageBase
    {
        /// <summary>
        /// Holds the constants declared below, which works because const values are fixed at
        /// compile time; the action sheet result is compared against these same strings.
        /// </summary>
        readonly static string[] takePhotoActionSheetOptions = new string[] { chooseOptionString, cameraOptionString };
        // for setting the default image we need to know the cider
        Cider _cider;
        const string chooseOptionString = "Choose from device";
        const string cameraOptionString = "Use Camera";

        /// <summary>
        /// Has a single slot, and Wait(0) returns false at once when it is taken, so a second tap
        /// during an action is dropped rather than queued.
        /// </summary>
        readonly SemaphoreSlim _lock = new SemaphoreSlim(1);

        public CiderImagesPage(IDataRepository data, Cider cider, ImageSource img, List<ImageCider> imgs) : base("CiderImagesPage", data)
        {
            _cider = cider;
            SetContentWithActivityIndicator(new CiderImages(cider.Name, img, imgs, this), false);
        }

        public async Task SetImageAsDefault(ImageCider img)
        {
            if (!_lock.Wait(0)) return;
            try
            {
                // If saving throws, the modal stays open and finally still frees the lock.
                await _data.SetDefaultCiderImage(_cider, img);
                await Navigation.PopModalAsync();
            }
            finally
            {
                _lock.Release();
            }
        }

        public bool CanSetDefaultImage()
        {
            // Yields false when the details are null.
            return _cider.GetDetailsNoLoad()?.UserCanSetDefaultImage ?? false;
        }

        public async Task HandlePhotoButtonClick()
        {
            if (!_lock.Wait(0)) return;
            try
            {
                // Cancel or dismissing gives a result that matches neither option, so nothing
                // runs.
                string result = await DisplayActionSheet("Add Photo", "Cancel", null, takePhotoActionSheetOptions);
                if (result == chooseOptionString)
                {
                    await DependencyService.Get<IPhotoOptions>().TakeOrChoosePicture(this, _data, _cider, profile: null, type: "cider", useCamera: false);
                }
                else if (result == cameraOptionString)
                {
                    await DependencyService.Get<IPhotoOptions>().TakeOrChoosePicture(this, _data, _cider, profile: null, type: "cider", useCamera: true);
                }
            }
            finally
            {
                _lock.Release();
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This static stays set across page instances unless reset here.
            CiderImageLayout.SetImageToDefaultSize = null;
        }

        public static async Task<CiderImagesPage> CreatePage(IDataRepository data, Cider cider, ImageSource img)
        {
            // Awaited first so the constructor can stay synchronous and receive the full list.
            List<ImageCider> imgs = await cider.AdditionalImagesAsync();
            return new CiderImagesPage(data, cider, img, imgs);
        }
    }
}
