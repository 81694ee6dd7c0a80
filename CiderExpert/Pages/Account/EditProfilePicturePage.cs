/*
 * Shows a page where the user picks one of a list of default profile pictures and saves it as
 * their profile photo. Create loads the picture addresses from the repository and builds the page,
 * which hands them on to a view along with the data source and the page itself. PictureGallery
 * lays the pictures out in rows of three, and each tapped picture records its address in shared
 * static fields. The button then reads that address, saves it through the repository and closes
 * the page through the supplied callback.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;



namespace CalleVo.Pages.Account
{
    public class EditProfilePicturePage : ContentPageBase
    {
        public EditProfilePicturePage(IDataRepository data, PublicProfile profile, IEnumerable<string> defaultProfilePictures) : base(nameof(EditProfilePicturePage), data)
        {
            SetContentWithActivityIndicator(new EditProfilePictureView(data, profile, defaultProfilePictures, this), false);
        }
        /// <summary>
        /// Returns null when the repository call fails, so callers must check for null before
        /// pushing the page.
        /// </summary>
        public static async Task<EditProfilePicturePage> Create(IDataRepository data, PublicProfile profile)
        {
            var imageListResult = await data.GetDefaultProfileImageOptions();
            if (!imageListResult.Succeeded) { return null; }
            return new EditProfilePicturePage(data, profile, imageListResult.Result);
        }
    }
    public class PictureGallery : StackLayout
    {
        /// <summary>
        /// A tappable image that remembers its address, so a tap can record which picture was
        /// chosen.
        /// </summary>
        public class ProfilePicture : Image
        {
            public string ImageString { get; set; }


            public ProfilePicture()
            {
                Aspect = Aspect.AspectFill;
                // The size is fixed at 60 by 60 on narrow screens and on iOS; in other cases no
                // size is requested here.
                if (!App.ScreenDim.IsWide || Device.RuntimePlatform == Device.iOS)
                {
                    WidthRequest = 60;
                    HeightRequest = 60;
                }
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    HandlePicTap();
                };
                GestureRecognizers.Add(tapGestureRecognizer);

            }

            public void HandlePicTap()
            {
                // The orange background marks the selection, so tapping the selected picture again
                // deselects it and clears the chosen address.
                if (this.BackgroundColor == (Color)Application.Current.Resources["Orange"])
                {
                    this.BackgroundColor = Color.White;
                    _selectedString = null;
                }
                else
                {
                    // Resets every gallery image, this one included, so at most one picture is
                    // highlighted at a time.
                    foreach (var image in _imageList)
                    {
                        image.BackgroundColor = Color.White;
                    }

                    this.BackgroundColor = (Color)Application.Current.Resources["Orange"];

                    _selectedString = ImageString;

                }
            }
        }

        /// <summary>
        /// Static, so these are shared by every gallery; each new gallery resets them and takes
        /// them over.
        /// </summary>
        public static List<Image> _imageList;

        public static string _selectedString = null;

        public PictureGallery(EditProfilePicturePage enclosingPage, IEnumerable<string> imageList, IDataRepository data, Func<System.Threading.Tasks.Task> popPage)
        {
            int count = 0;
            Image thisStart = null;
            Image thisCenter = null;
            this.VerticalOptions = LayoutOptions.Start;
            _imageList = new List<Image>();
            _selectedString = null;


            foreach (string thisImageString in imageList)
            {
                count++;
                // Every third picture closes a row of three. For example, seven addresses give
                // rows 1-2-3 and 4-5-6, and the seventh is left as a lone start image.
                if (count % 3 == 0 && thisStart != null && thisCenter != null)
                {
                    Image thisEnd = new ProfilePicture { ImageString = thisImageString, HorizontalOptions = LayoutOptions.EndAndExpand, Source = GetImage(thisImageString) };
                    _imageList.Add(thisEnd);
                    var thisStack = GetImageRow(thisStart, thisCenter, thisEnd);

                    thisStart = null; thisCenter = null;

                    this.Children.Add(thisStack);
                    continue;
                }
                if (thisStart == null)
                {
                    thisStart = new ProfilePicture { ImageString = thisImageString, HorizontalOptions = LayoutOptions.StartAndExpand, Source = GetImage(thisImageString) };
                    _imageList.Add(thisStart);
                }
                else if (thisCenter == null)
                {
                    thisCenter = new ProfilePicture { ImageString = thisImageString, HorizontalOptions = LayoutOptions.CenterAndExpand, Source = GetImage(thisImageString) };
                    _imageList.Add(thisCenter);
                }

            }

            // Adds the leftover one or two images as a final short row when the count is not a
            // multiple of three.
            if (thisStart != null)
            {
                StackLayout stack = new StackLayout { Orientation = StackOrientation.Horizontal };

                stack.Children.Add(thisStart);
                if (thisCenter != null)
                {
                    stack.Children.Add(thisCenter);
                }

                this.Children.Add(stack);
            }
            var button = new Button
            {
                Text = "Set As Profile Photo",
                Style = (Style)Application.Current.Resources["btnStyleSecondary"],
                HorizontalOptions = LayoutOptions.Center,
                TranslationY = 10,
                WidthRequest = 180
            };
            button.Clicked += async (s, e) =>
            {
            // Tapping the button with nothing selected only shows an alert; no save is attempted.
            if (string.IsNullOrWhiteSpace(_selectedString))
            {
                await enclosingPage.DisplayAlert("Error", "Choose A Profile Picture", "Ok");
            }
            else
            {
               enclosingPage.StartActivityIndicator();
               // The activity indicator runs only while this save call is awaited.
               await data.SetProfilePictureToDefault(_selectedString);
               enclosingPage.StopActivityIndicator();
                   await enclosingPage.DisplayAlert("Success", "Your profile picture change was successful!", "Ok");
                // The page closes only after the success alert is dismissed.
                await popPage();
            }
            };

            this.Children.Add(button);
        }





        /// <summary>
        /// The Uri constructor throws for a string that is not a valid absolute address. Fetched
        /// images are cached for 14 days.
        /// </summary>
        public ImageSource GetImage(string imageUrl)
        {
            ImageSource gallerySource = new UriImageSource
            {
                CachingEnabled = true,

                Uri = new Uri(imageUrl),
                CacheValidity = new TimeSpan(14, 0, 0, 0),
            };

            return gallerySource;
        }

        /// <summary>
        /// The three images appear left to right in the order given; each image's horizontal
        /// options spread them across the row.
        /// </summary>
        private StackLayout GetImageRow(Image imageStart, Image imageCenter, Image imageEnd)
        {
            StackLayout stack = new StackLayout { Orientation = StackOrientation.Horizontal };


            stack.Children.Add(imageStart);
            stack.Children.Add(imageCenter);
            stack.Children.Add(imageEnd);

            return stack;
        }
    }
}
