namespace CalleVo.Pages.NewVersion
{
	using System;
	using System.Threading;
	using Xamarin.Forms;
	using CalleVo.DataAccessLayer.Interfaces;
	using CalleVo.DataAccessLayer.PublicModel;
	using CalleVo.Infrastructure;

	/// <summary>
	/// Cider home page showing cider profile, menu and events buttons.
	/// </summary>
	public class CiderHomePage : ContentPageBase
	{
		private CiderHomeView _content = null; 
		public bool ShowTooltipCiderHome { get; internal set; } = false;

		private SemaphoreSlim _settingsBtnLock = new SemaphoreSlim(1);

		/// <summary>
		///     Cider Home Page constructor
		/// </summary>
		/// <param name="data">An active user token on a profile to view</param>
		public CiderHomePage(IDataRepository data) : base("CiderHomePage", data)
		{
			// This is computed before the view is built, because CiderHomeView shows the tooltips
			// and marks them seen in its constructor.
			ShowTooltipCiderHome = !InstructionalTooltipMgr.HasTooltipBeenSeen(InstructionalTooltipMgr.CiderHomeTooltips);
			_content = new CiderHomeView(data, this, ShowTooltipCiderHome); 

			AbsoluteLayout topScreenMenu = new AbsoluteLayout
			{
				BackgroundColor = (Color) Application.Current.Resources["BrightGreen"],
				Padding = 5
			};

			// title label centered
			Label title = new Label
			{
				Text = "CIDER HOME",
				TextColor = Color.White,
				FontFamily = (OnPlatform<string>)Application.Current.Resources["RalewayBold"],
				FontSize = 17
			};

			AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds(title, new Rectangle(.5, .5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			topScreenMenu.Children.Add(title);

			// settings button on right
			ToolbarItem settingsButton = new ToolbarItem
			{
				IconImageSource = "settings.png",
				Text = "Settings"
			};
			settingsButton.Clicked += SettingsBtn_Clicked;
			ToolbarItems.Add(settingsButton);

			StackLayout encompassingView = new StackLayout
			{
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = (Color)Application.Current.Resources["MediumGray"]
			};
			encompassingView.Children.Add(topScreenMenu);
			encompassingView.Children.Add(_content);

			SetContentWithActivityIndicator(encompassingView, false);
		}

		/// <summary>
		/// Handles when Settings button is clicked. If double-click occurs, 
		/// the method will return and do nothing.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void SettingsBtn_Clicked(object sender, EventArgs e)
		{
			// Wait(0) drops clicks while an earlier click is still fetching the profile or
			// navigating.
			if (!_settingsBtnLock.Wait(0))
				return;

			try
			{
				// update the token before navigating to account settings page
				PublicProfile profile = await _data.CurrentUser.UpdateTokenAndGetPublicProfile(_data, false, false);
				await Navigation.PushAsync(new CalleVo.Pages.Account.SettingsPage(_data, profile));
			}
			finally
			{
				_settingsBtnLock.Release();
			}
		}

		public void RemoveTooltips()
		{
			_content.RemoveTooltips();
		}

		/// <summary>
		/// Method to create page
		/// </summary>
		/// <param name="data">An active user token on a profile to view</param>
		public static CiderHomePage CreatePage(IDataRepository data)
		{
			return new CiderHomePage(data); 
		}

		/// <summary>
		/// OnAppearing event handler
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The current event and location are re-read on every appearance, so the labels follow
			// check-in changes made on other pages.
			if(_content != null)
				_content.ResetCheckedInMenuAndEventLabels();
		}

		/// <summary>
		/// OnDisappearing event handler
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Tooltips are cleared whenever the page is hidden, so they do not persist across
			// navigation.
			_content.RemoveTooltips();
		}
	}
}
