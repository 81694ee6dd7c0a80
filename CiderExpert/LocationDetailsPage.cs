/*
 * Shows a retailer location under a green "RETAILER" header, with the location's details view on
 * top. When the location lists cideries seen there, those cideries appear in a list below the
 * details view, which becomes the list's header. Tapping a cidery opens its detail page. The
 * static CreatePage factories first resolve the location's cidery ids into Cidery objects through
 * the repository, and only then build the page, because the constructor reads the resolved
 * CideriesSeenHereObject. The tap lock stops overlapping taps from opening more than one detail
 * page at a time.
 */
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Views;
using CalleVo.Views.CideryViews;
using CalleVo.Pages;

namespace CalleVo
{
    public class LocationDetailsPage : ContentPageBase, ITapLock
    {
        /// <summary>
        /// Assigned only when CideriesSeenHere is non-null. ShowCideryDetailPage is wired only to
        /// this list's ItemSelected event.
        /// </summary>
        private ListView _listview;

        public LocationDetailsPage(IDataRepository data, Location location) : base("LocationDetailsPage", data)
        {
            var locationContent = new LocationDetailsContentView(location, this, data);

            var headerLayout = new AbsoluteLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["BrightGreen"],
                Padding = 5
            };
            var label = new Label
            {
                Text = "RETAILER",
                TextColor = Color.White,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["RalewayBold"],
                FontSize = 17
            };
            AbsoluteLayout.SetLayoutFlags(label, AbsoluteLayoutFlags.PositionProportional);
            // The proportional position 0.5, 0.5 centres the label, and a width and height of -1
            // let it size itself.
            AbsoluteLayout.SetLayoutBounds(label, new Rectangle(0.5, 0.5, -1, -1));
            headerLayout.Children.Add(label);

            // Without a cidery list, the details view fills the page by itself.
            if (location.CideriesSeenHere == null)
            {
                locationContent.Margin = new Thickness(8, 0, 8, 0);
                locationContent.VerticalOptions = LayoutOptions.FillAndExpand;
                locationContent.BackgroundColor = Color.White;

                var stackLayout = new StackLayout
                {
                    Spacing = 0,
                    BackgroundColor = (Color)Application.Current.Resources["MediumGray"],
                    Children = { headerLayout, locationContent }
                };

                SetContentWithActivityIndicator(stackLayout);
            }
            else
            {
                _listview = new ListView
                {
                    Header = locationContent,
                    Margin = new Thickness(8, 0, 8, 0),
                    BackgroundColor = Color.White,
                    HasUnevenRows = true,
                    ItemTemplate = new DataTemplate(() => new CideryListViewCell(false)),
                    ItemsSource = location.CideriesSeenHereObject
                };

                _listview.Footer = new StackLayout();
                // Clearing SelectedItem after navigation raises this event again with a null item,
                // and ShowCideryDetailPage returns early on null.
                _listview.ItemSelected += async (sender, args) =>
                    await ShowCideryDetailPage((Cidery)args.SelectedItem, data);

                var stackLayout = new StackLayout
                {
                    Spacing = 0,
                    BackgroundColor = (Color)Application.Current.Resources["MediumGray"],
                    Children = { headerLayout, _listview },
                };

                SetContentWithActivityIndicator(stackLayout);
            }
        }

        public static async Task<LocationDetailsPage> CreatePage(IDataRepository data, Location location)
        {
            await SetTastingRoomInfoAndCideriesForLoc(data, location);
            return new LocationDetailsPage(data, location);
        }

        /// <summary>
        /// Builds the page from a location fetched by url. Succeeded, Ex, ErrorMessage and
        /// ErrorCode are always copied from the lookup, and Result is set only on success.
        /// </summary>
        public static async Task<CEStatus<Page>> CreatePage(IDataRepository data, string url)
        {
            var result = new CEStatus<Page>();
            var location = await data.GetLocationDetails(url);
            if (location.Succeeded)
            {
                await SetTastingRoomInfoAndCideriesForLoc(data, location.Result);
                result.Result = new LocationDetailsPage(data, location.Result);
            }
            result.Succeeded = location.Succeeded;
            result.Ex = location.Ex;
            result.ErrorMessage = location.ErrorMessage;
            result.ErrorCode = location.ErrorCode;
            return result;
        }

        /// <summary>
        /// Resolves the id lists one awaited repository call at a time. Tasting-room cideries come
        /// first, then seen-here ids that are not tasting rooms. For example, with TastingRoomFor
        /// [1] and CideriesSeenHere [1, 2], CideriesSeenHereObject becomes [cidery 1, cidery 2], so
        /// each tasting-room cidery appears only once. CideriesSeenHereObject is set only when
        /// CideriesSeenHere is non-null.
        /// </summary>
        private static async Task SetTastingRoomInfoAndCideriesForLoc(IDataRepository data, Location location)
        {
            var cidTastingRoomList = new List<Cidery>();
            if (location.TastingRoomFor != null)
            {
                foreach (int cid in location.TastingRoomFor)
                {
                    cidTastingRoomList.Add(await data.GetCidery(cid));
                }
                location.TastingRoomForCideryObject = cidTastingRoomList;
            }

            var allCid = new List<Cidery>();
            allCid.AddRange(cidTastingRoomList);
            if (location.CideriesSeenHere != null)
            {
                foreach (int cid in location.CideriesSeenHere)
                {
                    if (location.TastingRoomFor != null)
                    {
                        if (!location.TastingRoomFor.Contains(cid))
                        {
                            allCid.Add(await data.GetCidery(cid));
                        }
                    }
                    else
                    {
                        allCid.Add(await data.GetCidery(cid));
                    }
                }
                location.CideriesSeenHereObject = allCid;
            }
        }

        /// <summary>
        /// Holds the lock state that AcquireTapLock and ReleaseTapLock use for this page.
        /// </summary>
        TapLock ITapLock.TapLockVars { get; set; }

        public async Task ShowCideryDetailPage(Cidery cidery, IDataRepository dataRepository)
        {
            if (cidery == null) return;

            string errorTitle = null;
            string errorDescription = null;

            // If the lock is already held, the tap is ignored.
            if (this.AcquireTapLock())
            {
                try
                {
                    StartActivityIndicator();
                    var detailsPage = await CalleVo.Pages.CideryPages.CideryDetailsPage.CreatePage(cidery, dataRepository, "LocationDetailsPage");
                    await Navigation.PushAsync(detailsPage);
                    _listview.SelectedItem = null;
                }
                catch (TaskCanceledException ex)
                {
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    ReportException("NetworkTimeout", ex);
                }
                catch (Exception ex)
                {
                    errorTitle = "Problem loading cidery";
                    errorDescription = "Please try again or restart the app";
                    ReportException("FailedToGetCidery", ex, ErrorSeverity.Error);
                }
                finally
                {
                    // Runs on both success and failure, so the indicator and lock never stay
                    // active after an error.
                    StopActivityIndicator();
                    this.ReleaseTapLock();
                }

                // The alert is shown after the lock is released, so the user can tap again
                // straight after dismissing it.
                if (errorTitle != null)
                {
                    await DisplayAlert(errorTitle, errorDescription, "Ok");
                }

                if (cidery != null)
                    _listview.SelectedItem = null;
            }
        }
    }
}
