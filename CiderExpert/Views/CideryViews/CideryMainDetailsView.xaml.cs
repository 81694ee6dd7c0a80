/*
 * Shows a cidery's main details in a grid and wires taps on them to open web links, tasting room
 * detail pages and the edit page. The constructor first sets display names for every tasting room
 * when extra tap rooms exist. It then loads the XAML and, when there is no image, spreads the
 * labels over the picture's space. Next it attaches tap handlers and finally adds one grid row per
 * extra tap room. Contact, tasting room and edit taps share one semaphore taken without waiting,
 * so a tap that arrives while another is being handled is dropped rather than queued.
 */
using CalleVo.DataAccessLayer.JsonModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using CalleVo.DataAccessLayer.PublicModel;
using System.Threading;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.Infrastructure;
using CalleVo.Pages.CideryPages;

namespace CalleVo.Views.CideryViews
{
    public partial class CideryMainDetailsView : StackLayout
    {
        private readonly MoreCideryInfoObject _details;
        private readonly IDataRepository _data;
        private ContentPageBase _enclosingPage;
        private readonly Cidery _cidery;
        private readonly ImageSource _img;

        // Only allow one cidery (main) details loading at a time
        private SemaphoreSlim _lock = new SemaphoreSlim(1);

        // Store the row number where these views are. If there are multiple tap rooms we need to add more rows
        private int _websiteLblRow = 3;
        private int _ownershipDetailsRow = 4;

        // Same as above but for the span
        private int _cideryPicRowSpan = 5;

        public CideryMainDetailsView(Cidery cidery, MoreCideryInfoObject details, ImageSource img, IDataRepository data, ContentPageBase enclosingPage)
        {
            _data = data;
            _details = details;
            _enclosingPage = enclosingPage;
            _cidery = cidery;
            _img = img;

            // Names must be set before SetupOtherTapRooms reads FullName for the labels it builds,
            // and this call runs before InitializeComponent loads the XAML.
            if (details.OtherTapRooms != null && details.OtherTapRooms.Count() > 0)
            {
                SetupOtherTapRoomsDisplayName();
            }

            BindingContext = cidery;
            InitializeComponent();

            if (img == null)
            {
                // Only show the name if we don't have a picture of the cidery
                CideryPicture.IsVisible = false;
                // Without a picture, each label moves into column 0 and its span widens to cover
                // the space the hidden picture leaves.
                Grid.SetColumn(CideryName, 0);
                Grid.SetColumnSpan(CideryName, 2);
                Grid.SetColumn(CideryLocation, 0);
                Grid.SetColumnSpan(CideryLocation, 2);
                Grid.SetColumn(TastingRoomLoc, 0);
                Grid.SetColumnSpan(TastingRoomLoc, 2);
                Grid.SetColumn(WebsiteLbl, 0);
                Grid.SetColumnSpan(WebsiteLbl, 2);
                Grid.SetColumn(OwnershipDetails, 0);
                Grid.SetColumnSpan(OwnershipDetails, 3);
                Grid.SetColumn(NoLongerOperatingText, 0);
                Grid.SetColumnSpan(NoLongerOperatingText, 3);
                Grid.SetColumn(ShippingInfoLayout, 0);
                Grid.SetColumnSpan(ShippingInfoLayout, 3);
            }
            else
            {
                CideryPicture.Source = img;
                CideryPicture.CacheDuration = TimeSpan.FromDays(30);
            }

            // The URL is read from details at tap time, not here; a null or empty URL makes the
            // tap do nothing.
            SetupContactButton(WebsiteLbl, d => d.URL);
            // Only the shipping link reports the click, through a tracker that runs alongside
            // opening the link.
            SetupContactButton(ShippingBusinessUrl, d => d.UrlForShippingOrders, "", d => _data.RegisterOnlineStoreClickAsync(d.CideryId, true, true));
            SetupContactButton(OwnershipDetails, d => d.OwnerUrl);
            SetupTastingRoomButton(TastingRoomLoc, d => d.TastingRoom, enclosingPage);

            // This runs after InitializeComponent because it edits MainGrid and moves labels the
            // XAML created.
            if (details.OtherTapRooms != null && details.OtherTapRooms.Count() > 0)
            {
                SetupOtherTapRooms();
            }
        }

        /// <summary>
        /// Each extra tap room moves the website and ownership labels down one row, lengthens the
        /// picture's row span by one, and puts its own location row where the website label just
        /// was. From the starting values, one tap room gives website 4, ownership 5, span 6 and the
        /// tap room at row 3; a second gives 5, 6, 7 and row 4.
        /// </summary>
        private void SetupOtherTapRooms()
        {
            for (int i = 0; i < _details.OtherTapRooms.Count(); ++i)
            {
                // Since for each tap room we add another row, the row counts for these should be accurate
                var tapRoomIndex = i;
                _websiteLblRow++;
                _ownershipDetailsRow++;
                _cideryPicRowSpan++;
                // Adds one auto-height row per tap room so the shifted labels have a row to move
                // into.
                MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // We have to re-do the original order because those elements are in memory with a row count that doesn't match the view anymore
                Grid.SetRow(WebsiteLbl, _websiteLblRow);
                Grid.SetRow(OwnershipDetails, _ownershipDetailsRow);
                Grid.SetRowSpan(CideryPicture, _cideryPicRowSpan);

                var otherTapRoomInnerLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 5, 0, 0) };
                var otherTapRoomLocImage = new Image { Source = "cideryLoc.png", Aspect = Aspect.AspectFit, HeightRequest = 20 };
                var otherTapRoomLocLabel = new Label { FontSize = 13, TextColor = (Color)Application.Current.Resources["DarkGray"], Text = _details.OtherTapRooms[tapRoomIndex].FullName };
                otherTapRoomInnerLayout.Children.Add(otherTapRoomLocImage);
                otherTapRoomInnerLayout.Children.Add(otherTapRoomLocLabel);
                // The lambda reads tapRoomIndex, a copy made for this pass, and
                // SetupTastingRoomButton calls it immediately, so each row opens its own tap room.
                SetupTastingRoomButton(otherTapRoomInnerLayout, d => d.OtherTapRooms[tapRoomIndex], _enclosingPage);
                Grid.SetRow(otherTapRoomInnerLayout, _websiteLblRow - 1);
                // Columns match the constructor's layout: beside the picture in column 1, or
                // across columns 0 and 1 when there is no picture.
                if (_img == null)
                {
                    Grid.SetColumn(otherTapRoomInnerLayout, 0);
                    Grid.SetColumnSpan(otherTapRoomInnerLayout, 2);
                }
                else
                {
                    Grid.SetColumn(otherTapRoomInnerLayout, 1);
                }
                MainGrid.Children.Add(otherTapRoomInnerLayout);
            }
        }

        /// <summary>
        /// Compares the cities and states of the cidery and all its tasting rooms, then passes the
        /// same three choices to SetFullName for the main tasting room and every extra one.
        /// </summary>
        private void SetupOtherTapRoomsDisplayName()
        {
            var tastingRooms = new List<Location>() { _details.TastingRoom };
            var anyTapRoomInDiffState = false;
            var anyTapRoomInDiffCity = false;
            var useZipCode = true;

            foreach (var otherTapRoom in _details.OtherTapRooms)
            {
                // Each pass scans all extra tap rooms against the cidery and every room collected
                // so far, so a flag once set stays set; on the first pass the collection holds
                // only the main tasting room.
                if (_details.OtherTapRooms.Any(tapRoom => tastingRooms.Any(tasteRoom => tasteRoom.State != tapRoom.State) || _cidery.State != tapRoom.State))
                {
                    anyTapRoomInDiffState = true;
                }

                if (_details.OtherTapRooms.Any(tapRoom => tastingRooms.Any(tasteRoom => tasteRoom.City != tapRoom.City) || _cidery.City != tapRoom.City))
                {
                    anyTapRoomInDiffCity = true;
                }

                tastingRooms.Add(otherTapRoom);
            }

            foreach (var tapRoom in tastingRooms)
            {
                // Zip codes are dropped only when both flags are set. With the cidery and tasting
                // room in city A, state X and a tap room in city B, state Y, every name gets
                // SetFullName(false, true, true). If that tap room is also in city A, state X,
                // every name gets SetFullName(true, false, false).
                if (anyTapRoomInDiffState && anyTapRoomInDiffCity)
                {
                    useZipCode = false;
                }

                tapRoom.SetFullName(useZipCode, anyTapRoomInDiffCity, anyTapRoomInDiffState);
            }
        }

        /// <summary>
        /// Opens urlPrefix plus the URL chosen by urlFunc through the platform launcher. The tap is
        /// ignored if another action holds the lock, and the lock stays held until the launcher
        /// call finishes.
        /// </summary>
        private void SetupContactButton(View button, Func<MoreCideryInfoObject, string> urlFunc, string urlPrefix = "", Func<MoreCideryInfoObject, Task> backgroundTracker = null)
        {
            var tapped = new TapGestureRecognizer();
            tapped.Tapped += async (a, b) =>
            {
                if (_lock.Wait(0))
                {
                    try
                    {
                        var url = urlFunc(_details);
                        if (!string.IsNullOrEmpty(url))
                        {
                            // The tracker is started on the thread pool and not awaited, so
                            // opening the link doesn't wait for it and its failures don't reach
                            // this handler.
                            if (backgroundTracker != null) Task.Run(async () => { await backgroundTracker(_details); });
                            await Xamarin.Essentials.Launcher.OpenAsync(new Uri(urlPrefix + url));
                        }
                    }
                    finally
                    {
                        _lock.Release();
                    }
                }
            };
            button.GestureRecognizers.Add(tapped);
        }

        private void SetupTastingRoomButton(View view, Func<MoreCideryInfoObject, Location> locFunc, ContentPageBase enclosingPage)
        {
            // The location is read once, when the handler is attached; a null location gives a tap
            // that ShowLocationDetailPage ignores.
            var location = locFunc(_details);
            var tapped = new TapGestureRecognizer();
            tapped.Tapped += async (a, b) =>
            {
                await ShowLocationDetailPage(location, _data);
            };
            view.GestureRecognizers.Add(tapped);
        }

        private async Task ShowLocationDetailPage(Location loc, IDataRepository dataRepository)
        {
            if (loc == null) return;

            string errorTitle = null;
            string errorDescription = null;
            LocationDetailsPage detailsPage = null;
            // The lock covers only page creation. It is released before navigation or the alert,
            // so those awaits don't hold up other taps.
            if (_lock.Wait(0))
            {
                try
                {
                    _enclosingPage.StartActivityIndicator();
                    detailsPage = await LocationDetailsPage.CreatePage(dataRepository, loc);
                }
                catch (TaskCanceledException ex)
                {
                    // A cancelled task is treated as a network timeout; any other failure is
                    // reported as a warning. In both cases the user sees an alert after the lock
                    // is released.
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _enclosingPage.ReportException("NetworkTimeout", ex);
                }
                catch (Exception ex)
                {
                    errorTitle = "Problem loading tasting room details";
                    errorDescription = "Please try again or restart the app";
                    _enclosingPage.ReportException("FailedToGetTastingRoom", ex, ErrorSeverity.Warning);
                }
                finally
                {
                    // The spinner and the lock are cleared whether page creation succeeded or
                    // failed.
                    _enclosingPage.StopActivityIndicator();
                    _lock.Release();
                }

                if (detailsPage != null)
                {
                    // Pushes onto this view's own Navigation, while the edit page uses the
                    // enclosing page's.
                    await Navigation.PushAsync(detailsPage);
                }
                else if (errorTitle != null)
                {
                    await _enclosingPage.DisplayAlert(errorTitle, errorDescription, "Ok");
                }
            }
        }

        private async void EditIcon_Clicked(object sender, EventArgs e)
        {
            // Unlike the tasting room flow, the lock stays held while EditCideryPage is built and
            // during the modal push.
            if (_lock.Wait(0))
            {
                try
                {
                    await _enclosingPage.Navigation.PushModalAsync(await EditCideryPage.CreatePage(_cidery, _data));
                }
                finally
                {
                    _lock.Release();
                }
            }
        }

        private void USStateShippingSummary_Tapped(object sender, EventArgs e)
        {
            // When the label is tapped the list of all US States to ship to should toggle
            ShipsToUSStatesFullList.IsVisible = !ShipsToUSStatesFullList.IsVisible;
        }
    }
}
