using DataAccessLayer.Models;
using CalleVo.Infrastructure;
using CalleVo.Logic.Converters;
using CalleVo.Logic.Sync;
using CalleVo.Logic.Utils;
using CalleVo.Pages.HelpPages;
using CalleVo.Pages.Settings;
using Sentry;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Pages.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentView
    {
        //================================================
        //      Layout:
        //================================================
        private void InitializeComponent()
        {
            var rootLayout = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = GetResource<Color>("MediumGray")
            };

            var headerLayout = new AbsoluteLayout
            {
                BackgroundColor = GetResource<Color>("BrightGreen"),
                Padding = new Thickness(5)
            };
            var headerLabel = new Label
            {
                Text = "SETTINGS",
                TextColor = Color.White,
                FontSize = 17,
                FontFamily = GetResource<string>("RalewayBold")
            };
            AbsoluteLayout.SetLayoutBounds(headerLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(headerLabel, AbsoluteLayoutFlags.PositionProportional);
            headerLayout.Children.Add(headerLabel);
            rootLayout.Children.Add(headerLayout);

            MainLayout = new Grid
            {
                Padding = new Thickness(10),
                RowSpacing = 0,
                Margin = new Thickness(8, 0, 8, 0),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            for (int row = 0; row < 9; row++)
            {
                MainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            MainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            MainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            EditPhotoLay = new AbsoluteLayout();
            Grid.SetRow(EditPhotoLay, 0);
            Grid.SetRowSpan(EditPhotoLay, 5);
            Grid.SetColumn(EditPhotoLay, 0);

            ProfilePicture = new ImageCircle
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 80,
                WidthRequest = 80
            };
            AbsoluteLayout.SetLayoutBounds(ProfilePicture, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(ProfilePicture, AbsoluteLayoutFlags.PositionProportional);
            ProfilePicture.SetBinding(Image.SourceProperty, new Binding("ProfilePic", converter: GetResource<IValueConverter>("UrlToImageConverter")));
            EditPhotoLay.Children.Add(ProfilePicture);

            var editPhotoLabel = new Label
            {
                BackgroundColor = GetResource<Color>("LightGray"),
                Opacity = 0.5,
                TextColor = GetResource<Color>("DarkGray"),
                FontSize = 13,
                Text = "EDIT",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            AbsoluteLayout.SetLayoutBounds(editPhotoLabel, new Rectangle(0.5, 0.5, 80, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(editPhotoLabel, AbsoluteLayoutFlags.PositionProportional);
            EditPhotoLay.Children.Add(editPhotoLabel);
            MainLayout.Children.Add(EditPhotoLay);

            Username = new Label
            {
                TextColor = GetResource<Color>("DarkGray"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 20
            };
            Grid.SetRow(Username, 0);
            Grid.SetColumn(Username, 1);
            MainLayout.Children.Add(Username);

            Score = CreateValueSpan();
            MainLayout.Children.Add(CreateValueLabel(1, "Score ", Score));

            BadgeCount = CreateValueSpan();
            MainLayout.Children.Add(CreateValueLabel(2, "Badges ", BadgeCount));

            DrunkListLabel = CreateValueSpan();
            DisplayDrunkListLayout = CreateValueLabel(3, "Who can see your ratings ", DrunkListLabel);
            MainLayout.Children.Add(DisplayDrunkListLayout);

            StartPageLabel = CreateValueSpan();
            DisplayStartPage = CreateValueLabel(4, "Start on page ", StartPageLabel);
            MainLayout.Children.Add(DisplayStartPage);

            HelpLayout = new RelativeLayout();
            MainLayout.Children.Add(CreateMenuFrame(5, "Help", HelpLayout));

            AboutLayout = new RelativeLayout();
            MainLayout.Children.Add(CreateMenuFrame(6, "About App", AboutLayout));

            ContactLayout = new RelativeLayout();
            MainLayout.Children.Add(CreateMenuFrame(7, "Contact Us", ContactLayout));

            ViewLogsLayout = new RelativeLayout();
            ViewLogsFrameLayout = CreateMenuFrame(8, "View Debug Logs", ViewLogsLayout);
            MainLayout.Children.Add(ViewLogsFrameLayout);

            rootLayout.Children.Add(MainLayout);

            EditAboutLay = new AbsoluteLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(8, 0, 8, 0)
            };
            EditAbout = new Label
            {
                Text = "Edit Profile",
                TextColor = Color.White,
                FontSize = 20,
                FontFamily = GetResource<string>("RalewayBold"),
                WidthRequest = 200,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = GetResource<Color>("BrightGreen"),
                HeightRequest = 34
            };
            AbsoluteLayout.SetLayoutBounds(EditAbout, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(EditAbout, AbsoluteLayoutFlags.PositionProportional);
            EditAboutLay.Children.Add(EditAbout);
            rootLayout.Children.Add(EditAboutLay);

            LogoutLayout = new AbsoluteLayout
            {
                Padding = new Thickness(5),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(8, 0, 8, 0)
            };
            var logoutLabel = new Label
            {
                Text = "Log Out",
                FontSize = 20,
                BackgroundColor = GetResource<Color>("Orange"),
                WidthRequest = 200,
                HeightRequest = 34,
                TextColor = Color.White,
                FontFamily = GetResource<string>("RalewayBold"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            AbsoluteLayout.SetLayoutBounds(logoutLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(logoutLabel, AbsoluteLayoutFlags.PositionProportional);
            LogoutLayout.Children.Add(logoutLabel);
            rootLayout.Children.Add(LogoutLayout);

            Content = rootLayout;
        }

        private static T GetResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        private static Span CreateValueSpan()
        {
            return new Span
            {
                FontSize = 13,
                FontFamily = GetResource<string>("RalewaySemiBold")
            };
        }

        private static Label CreateValueLabel(int row, string caption, Span valueSpan)
        {
            var label = new Label { TextColor = GetResource<Color>("DarkGray") };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 1);

            var formattedText = new FormattedString();
            formattedText.Spans.Add(new Span
            {
                Text = caption,
                FontFamily = GetResource<string>("RalewayRegular"),
                FontSize = 13
            });
            formattedText.Spans.Add(valueSpan);
            label.FormattedText = formattedText;
            return label;
        }

        private static Frame CreateMenuFrame(int row, string text, RelativeLayout layout)
        {
            var frame = new Frame
            {
                Margin = new Thickness(0, 3, 0, 0),
                Padding = new Thickness(1),
                BackgroundColor = GetResource<Color>("DarkGray"),
                HasShadow = false
            };
            Grid.SetRow(frame, row);
            Grid.SetColumn(frame, 0);
            Grid.SetColumnSpan(frame, 2);

            layout.BackgroundColor = GetResource<Color>("LightGray");

            var label = new Label
            {
                Text = text,
                TextColor = GetResource<Color>("DarkGray"),
                FontSize = 20,
                Margin = new Thickness(5, 10, 5, 10)
            };
            layout.Children.Add(label, Constraint.RelativeToParent(parent => parent.Width * 0.1));

            var arrow = new Image
            {
                Source = "arrowOrange.png",
                Aspect = Aspect.AspectFit,
                HeightRequest = 25,
                Margin = new Thickness(5, 10, 5, 10)
            };
            layout.Children.Add(arrow, Constraint.RelativeToParent(parent => parent.Width * 1 - 35));

            frame.Content = layout;
            return frame;
        }

        //================================================
        //      Main Functions:
        //================================================
        //Change Drunk List Visibility
        private async void ChangeDrunkListVisibility(object sender, EventArgs e)
        {
            DisplayDrunkListLayout.IsEnabled = false;
            changeDrunkListVisibility();
            DisplayDrunkListLayout.IsEnabled = true;
        }

        private async void changeDrunkListVisibility()
        {
            if (CacheUtils.IsOfflineMode())
            {
                await App.DisplayPageModal(new OfflinePage());
                return;
            }
            bool evt = GetVisibleDrunkListState();
            if (evt)
            {
                DrunkListLabel.Text = "Only your friends";
            }
            else
            {
                DrunkListLabel.Text = "Anyone";
            }
            evt = !evt;
            _ = SyncFlow.TimedSync();

            App.Database.setSettingsPrivacySetting(SettingsManager.IsEventOnDrunkListEnabled(evt));
            App.Database.setSettingsDrunkListNamesPrivacySetting(SettingsManager.IsNameOnDrunkListEnabled(evt));
            App.Database.setSettingsRatingsPrivacySetting(SettingsManager.IsRatingsDrunkListEnabled(evt));

            SyncFlow.PushChanges();

            SettingsView.PublicEvents = SettingsManager.IsEventOnDrunkListEnabled(evt);
            SettingsView.PublicNames = SettingsManager.IsNameOnDrunkListEnabled(evt);
            SettingsView.PublicRatings = SettingsManager.IsRatingsDrunkListEnabled(evt);
        }
        //Start Page Button
        private async void ChangeStartPage(object sender, EventArgs e)
        {
            DisplayStartPage.IsEnabled = false;
            changeStartPage();
            updateMainPage(2);
            DisplayStartPage.IsEnabled = true;
        }

        private void changeStartPage()
        {
            DocumentsStorage.SaveString(DocumentsStorage.StartTab, (Infrastructure.SettingsManager.AccountSettings.StarUpPage == 3 ? 1 : 3).ToString());
            DocumentsStorage.Flush(DocumentsStorage.StartTab);
            Infrastructure.SettingsManager.AccountSettings.StarUpPage = Infrastructure.SettingsManager.AccountSettings.StarUpPage == 3 ? 1 : 3;

            _ = SyncFlow.TimedSync();

            App.Database.setSettingsStartUpPage(Infrastructure.SettingsManager.GetStartPage() == 3 ? 1 : 3);
        }

        private async void helpButton(object sender, EventArgs e)
        {
            if (await Connectivity.HasAccessToBackend())
            {
                await App.DisplayPageModal(new HelpPageView());
            }
            else
            {
                await App.DisplayPageModal(new OfflinePage());
            }
        }

        private async void aboutButton(object sender, EventArgs e)
        {
            if (await Connectivity.HasAccessToBackend())
            {
                Xamarin.Essentials.Launcher.OpenAsync("https://support.example/");
            }
            else
            {
                await App.DisplayPageModal(new OfflinePage());
            }
        }

        private async void feedbacksupportButton(object sender, EventArgs e)
        {
            if (await Connectivity.HasAccessToBackend())
            {
                Xamarin.Essentials.Launcher.OpenAsync("https://support.example/");
            }
            else
            {
                await App.DisplayPageModal(new OfflinePage());
            }
        }

        //Move to Log's page
        private async void CheckViewLogsPage(object sender, EventArgs e)
        {
            ViewLogsLayout.IsEnabled = false;
            moveToLogs();
            if (CacheUtils.IsOfflineMode())
            {
                await App.DisplayPageModal(new OfflinePage());
                ViewLogsLayout.IsEnabled = true;
                return;
            }
            ViewLogsLayout.IsEnabled = true;
        }

        private async void moveToLogs()
        {
            if (loginDetails.IsOfflineMode())
            {
                return;
            }
            if (await Connectivity.HasAccessToBackend())
            {
                await App.DisplayPageModal(new BingePage(loginDetails.AccountID));
            }
            else
            {
                await App.DisplayPageModal(new OfflinePage());
            }
        }

        private async void loggingOut(object sender, EventArgs e)
        {
            LogoutLayout.IsEnabled = false;
            logout();
        }

        private async Task logout()
        {
            await QuestionModal.ShowModal("Log out?", "Are you sure you want to log out? Any unsynced data will not be uploaded when you log out.").ContinueWith((Task<bool> obj) =>
            {
                if (obj.Result)
                {
                    loginDetails.OfflineMode = false;

                    DocumentsStorage.SaveString(DocumentsStorage.OfflineMode, ((int)loginDetails.GetOfflineMode()).ToString());
                    DocumentsStorage.Flush(DocumentsStorage.OfflineMode);
                    ViewModelLocator.Cleanup();
                    loginDetails = null;

                    App.RemovePageHistory();
                    App.SetPageHistory(new StartPage());
                }
                LogoutLayout.IsEnabled = true;
                return true;
            });
        }

        //Edit About Function
        private async void editAbout(object sender, EventArgs e)
        {
            App.OpenModal(new AboutChange());
        }
    }
}
