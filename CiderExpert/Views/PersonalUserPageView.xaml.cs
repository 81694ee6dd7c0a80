/*
 * Shows the signed-in user's own profile section inside a UserPage: like and contribution counts,
 * location, collapsible ciders, about and reviews sections, and badge and notification headers.
 * The constructor and HandleRefresh both build a view model from the profile and user kind, then
 * refill the labels, so a refresh rebuilds the same state from a newly fetched profile. The
 * reviews section is open exactly when UserPageListView.ItemsSource is non-null, and the toggle
 * and refresh both rely on that. HandleRefresh uses UserPageListView without checking it, so it
 * expects the property to be set first.
 */
using FFImageLoading.Work;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.Infrastructure;
using Sentry;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Pages.Account;
using Xamarin.Essentials;

namespace CalleVo.Views
{
	public partial class PersonalUserPageView : ContentView
	{
		public ListView UserPageListView { get; set; }
		private IDataRepository _data;
		private PublicProfile _profile;
		private UserPage _enclosingPage;
		/// <summary>
		/// Initial count 1 lets only one refresh run at a time.
		/// </summary>
		private SemaphoreSlim _lock = new SemaphoreSlim(1);

		public PersonalUserPageView(PublicProfile profile, IDataRepository data, UserPage enclosingPage)
		{
			_profile = profile;
			_data = data;
			_enclosingPage = enclosingPage;
			BindingContext = new PersonalUserPageViewModel(this._profile, this._data.CurrentUser.GetUserKind());
			InitializeComponent();
            UpdateTextSpans();
			UpdateBadgeHeaderText();
            UpdateNotificationsHeaderText();
            // The handler ignores the passed count and recounts unseen notifications from _data.
            _data.NotificationCountChanged += count => UpdateNotificationsHeaderText();
		}

		public void UpdateTextSpans()
		{
			// Likes show only from 3 received votes, and contributions only from 50 views.
			LikeCountSection.IsVisible = _data.CurrentUser.ReviewVotesReceived >= 3;
			LikeCount.Text = _data.CurrentUser.ReviewVotesReceived.ToString();
			ContribCountSection.IsVisible = _data.CurrentUser.ContributionViews >= 50;
			// Views are rounded to the nearest hundred: 1,249 gives 12.49, then 12, shown as
			// "1,200"; 1,250 also gives 1,200 because Math.Round sends a midpoint to the even
			// number.
			ContribCount.Text = ((Math.Round(_data.CurrentUser.ContributionViews / 100.0, 0) * 100.0).ToString("N0"));
			string locStr = _profile.GetLocationString(_data);
			LocLabel.IsVisible = !string.IsNullOrWhiteSpace(locStr);
			LocLabel.Text = locStr;
		}

        public async Task<PublicProfile> HandleRefresh()
		{
			//this locked is required because the scrollview can invoke data refreshes faster than the refreshes can complete
			if (_lock.Wait(0)) //sync because cancellation tokens work weirdly in async locked statements
			{
				try
				{
					_enclosingPage.StartActivityIndicator();
					_profile = await _data.CurrentUser.UpdateTokenAndGetPublicProfile(_data, false, true);
					BindingContext = new PersonalUserPageViewModel(this._profile, this._data.CurrentUser.GetUserKind());
					UpdateTextSpans();

					UpdateNotificationsHeaderText();
					// The list is only refilled while the reviews section is open, so a refresh
					// does not expand a collapsed section.
					if (UserPageListView.ItemsSource != null)
					{
						NoRevsLabel.IsVisible = _profile.Reviews.Count == 0;
						// Most upvoted reviews come first, and ties put the newest first.
						UserPageListView.ItemsSource = _profile.Reviews.OrderByDescending(r => r.UpVotes).ThenByDescending(r => r.ReviewDate).ToList();
					}
				}
				catch (Exception ex)
				{
					_data.ReportException("ProfileRefreshFailure", ex);
				}
				finally
				{
					// Runs on failure too, so the pull-to-refresh spinner stops and the lock is
					// freed for the next refresh.
					UserPageListView.EndRefresh();
					_lock.Release();
					_enclosingPage.StopActivityIndicator();
				}
			}
			return _profile;
		}

		private async void Badge_Tapped(object sender, EventArgs e)
		{
			await _enclosingPage.Navigation.PushModalAsync(new Pages.NewVersion.BadgePage(_data, _profile, true));
		}

		private void MyCiders_Tapped(object sender, EventArgs e)
		{
			CidersLayout.IsVisible = !CidersLayout.IsVisible;
			MyCidersArrow.Source = CidersLayout.IsVisible ? "arrowOrangeDown.png" : "arrowOrange.png";
		}

		private void MyReviews_Tapped(object sender, EventArgs e)
		{
			if (UserPageListView != null)
			{
				//if the listview has not been populated with items yet, populate it and vice versa
				RecentActArrow.Source = UserPageListView.ItemsSource == null ? "arrowOrangeDown.png" : "arrowOrange.png";
				NoRevsLabel.IsVisible = UserPageListView.ItemsSource == null && _profile.Reviews.Count == 0;
				// Opening sets the sorted reviews and closing sets null, which is the state the
				// other methods check.
				UserPageListView.ItemsSource = UserPageListView.ItemsSource == null ? _profile.Reviews.OrderByDescending(r => r.UpVotes).ThenByDescending(r => r.ReviewDate).ToList() : null;
			}
		}

		private async void Blog_Tapped(object sender, EventArgs e)
		{
			// The link stays bold until OpenAsync finishes, then goes back to regular.
			Blog.FontFamily = (OnPlatform<string>)Application.Current.Resources["RalewayBold"];
			await Launcher.OpenAsync(new Uri(_profile.Blog));
			Blog.FontFamily = (OnPlatform<string>)Application.Current.Resources["RalewayRegular"];
		}

		private void About_Tapped(object sender, EventArgs e)
		{
			AboutLayout.IsVisible = !AboutLayout.IsVisible;
			AboutArrow.Source = AboutLayout.IsVisible ? "arrowOrangeDown.png" : "arrowOrange.png";
		}

		private void UserImage_Tapped(object sender, EventArgs e)
		{
			_enclosingPage.DisplayImage(_profile.Username, ProfilePicture.Source);
		}

		public void UpdateBadgeHeaderText()
		{
            BadgeHeader.Text = _data.CurrentUser.HasNewBadges ? "Badges NEW!" : "Badges";
        }

        public void UpdateNotificationsHeaderText()
		{
			// Counts every notification not yet seen; with none, the label has no number.
			int unseenCount = _data.Notifications.Where(n => !n.HaveSeen).Count();
			NotificationsLbl.Text = unseenCount > 0 ? $"Notifications ({unseenCount})" : "Notifications";
		}
	}
}
