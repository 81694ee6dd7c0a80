using System;
using System.Collections.Generic;
using FFImageLoading;
using FFImageLoading.Forms;
using CalleVo.DataAccessLayer.PublicModel;
using Sentry;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using static CalleVo.Pages.AddCiderView;

namespace CalleVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCiderView : ScrollView, IRefreshableBindingContext
    {
        private static Dictionary<string, string> _servingSizeUnitsDictionary = new Dictionary<string, string>
        {
            { "none", "none" },
            { "milliliters", "ml" },
            { "ounces", "oz" }
        };

        private static readonly string[] takePhotoActionSheetOptions = new string[]
        {
            "Choose from device",
            "Use Camera"
        };

        public EditCiderView()
        {
            InitializeComponent();

            var currentUser = (User)BindingContext;
            this.BindingContext = currentUser;

            this.PropertyChanged += (sender, args) =>
            {
                EnableOrDisableCategoryDetails();
            };

            EditDetailsBtn.Clicked += async (sender, args) =>
            {
                var editCiderDetailsPage = new EditCiderDetailsPage(_details, currentUser, _deltas, this);
                await this.Navigation.PushModalAsync(editCiderDetailsPage);
            };

            PhotoBtn.Clicked += async (sender, args) =>
            {
                var saved = await HandleSaveBtnClick();
                if (saved)
                {
                    await HandlePhotoButtonClick();
                }
            };

            PhotoOnlyBtn.Clicked += async (sender, args) =>
            {
                await HandlePhotoButtonClick();
            };

            SaveBtn.Clicked += async (sender, args) =>
            {
                var saved = await HandleSaveBtnClick();
                if (saved)
                {
                    await this.PopPage();
                }                
            };

            CancelBtn.Clicked += async (sender, args) =>
            {
                await this.PopPage();
            };
        }
    }
}
