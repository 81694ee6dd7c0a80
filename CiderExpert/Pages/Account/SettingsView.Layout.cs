/*
 * Builds the settings screen in code rather than XAML. It stacks a green title bar, a white
 * nine-row grid, an Edit Profile button and a Log Out button, then sets the stack as the view's
 * Content. The grid holds the profile photo, the username, four caption/value rows and four menu
 * rows. All colors and fonts come from application resources through GetResource, so every key
 * used must be present in Application.Current.Resources before InitializeComponent runs.
 */
using CalleVo.Infrastructure;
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
    public partial class SettingsView : ContentView
    {
        private Grid MainLayout;
        private AbsoluteLayout EditPhotoLay;
        private ImageCircle ProfilePicture;
        private Label Username;
        /// <summary>
        /// Each value span is the second span of its row's label, stored in a field so the value
        /// can be set apart from the fixed caption.
        /// </summary>
        private Span Score;
        private Span BadgeCount;
        private Span DrunkListLabel;
        private Label DisplayDrunkListLayout;
        private Span StartPageLabel;
        private Label DisplayStartPage;
        private RelativeLayout HelpLayout;
        private RelativeLayout AboutLayout;
        private RelativeLayout ContactLayout;
        private RelativeLayout ViewLogsLayout;
        private Frame ViewLogsFrameLayout;
        private AbsoluteLayout EditAboutLay;
        private Label EditAbout;
        private AbsoluteLayout LogoutLayout;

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
            var value = Application.Current.Resources[key];
            // An OnPlatform<T> entry converts implicitly to the current platform's value; any
            // other entry is cast directly, so a key that holds another type throws
            // InvalidCastException.
            return value is OnPlatform<T> onPlatform ? onPlatform : (T)value;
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
            // The caption span comes first and the value span after it, so both render as one line
            // of text in the label.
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
            // Menu frames span both columns and use the grid's full width, while value rows sit
            // only in column 1 beside the photo.
            Grid.SetColumnSpan(frame, 2);

            layout.BackgroundColor = GetResource<Color>("LightGray");

            var label = new Label
            {
                Text = text,
                TextColor = GetResource<Color>("DarkGray"),
                FontSize = 20,
                Margin = new Thickness(5, 10, 5, 10)
            };
            // X is 10% of the row width, so on a 300-wide row the label starts at 30.
            layout.Children.Add(label, Constraint.RelativeToParent(parent => parent.Width * 0.1));

            var arrow = new Image
            {
                Source = "arrowOrange.png",
                Aspect = Aspect.AspectFit,
                HeightRequest = 25,
                Margin = new Thickness(5, 10, 5, 10)
            };
            // X is the width minus 35, so on a 300-wide row the arrow starts at 265, near the
            // right edge.
            layout.Children.Add(arrow, Constraint.RelativeToParent(parent => parent.Width * 1 - 35));

            frame.Content = layout;
            return frame;
        }
    }
}
