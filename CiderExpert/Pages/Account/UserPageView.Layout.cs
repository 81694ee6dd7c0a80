/*
 * Builds the user profile view in code: a padded grid of eleven auto-height rows and three columns
 * holds the picture, name, stats, a follow button, collapsible section headers, an about panel and
 * a no-reviews message. InitializeComponent creates each element, binds text and visibility to the
 * binding context, wires taps to handlers and places elements through AddToGrid, which needs
 * MainLayout to exist first. CreateHeader builds each header and returns its label and arrow
 * through out parameters. Colors, fonts and converters come from FromResources.
 */
using System;

using Xamarin.Forms;
using CalleVo.Infrastructure;
using Xamarin.Essentials;
using System.Diagnostics;

namespace CalleVo.Pages.Account
{
    /// <summary>
    /// Page content
    /// </summary>
    public partial class UserPageView : ContentView
    {
        private Grid MainLayout;
        private ImageCircle ProfilePicture;
        private Label CountryLabel;
        /// <summary>
        /// Value part of the score line; the "Score: " prefix is a separate span, so only the
        /// number lives here.
        /// </summary>
        private Span Score;
        private Span BadgeCount;
        private AbsoluteLayout FollowLayout;
        private Label FollowLabel;
        private Frame HeaderBadgeLayout;
        private Image BadgeArrow;
        private Frame HeaderAboutLayout;
        private Image AboutArrow;
        /// <summary>
        /// Starts hidden; the About header sits above it in the grid.
        /// </summary>
        private StackLayout AboutLayout;
        private Label Blog;
        private Label Statement;
        private Frame HeaderDrunkListLayout;
        private Label DrunkListLabel;
        private Frame HeaderRecentActLayout;
        private Label ReviewLabel;
        private Image RecentActArrow;
        /// <summary>
        /// Starts hidden.
        /// </summary>
        private Label NoRevsLabel;

        /// <summary>
        /// Builds the layout of the view.
        /// </summary>
        private void InitializeComponent()
        {
            Color darkGray = FromResources<Color>("DarkGray");
            IValueConverter profileToVisibility = FromResources<IValueConverter>("ProfileToVisibilityConverter");

            MainLayout = new Grid
            {
                Padding = new Thickness(10),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            for (int row = 0; row < 11; row++)
            {
                MainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            MainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            MainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            MainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // profile picture
            ProfilePicture = new ImageCircle
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 80,
                WidthRequest = 80,
                HorizontalOptions = LayoutOptions.Center
            };
            ProfilePicture.SetBinding(Image.SourceProperty, new Binding("ProfilePic", converter: FromResources<IValueConverter>("UrlToImageConverter")));
            var profileTap = new TapGestureRecognizer();
            profileTap.Tapped += UserImage_Tapped;
            ProfilePicture.GestureRecognizers.Add(profileTap);
            AddToGrid(ProfilePicture, 0, 0, 1, 4);

            // user name
            var usernameLabel = new Label
            {
                TextColor = darkGray,
                FontFamily = FromResources<string>("RalewayBold"),
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 20
            };
            usernameLabel.SetBinding(Label.TextProperty, "Username");
            AddToGrid(usernameLabel, 0, 1);

            // country
            CountryLabel = new Label
            {
                FontFamily = FromResources<string>("RalewaySemiBold"),
                FontSize = 13,
                TextColor = darkGray,
                HorizontalOptions = LayoutOptions.Start
            };
            AddToGrid(CountryLabel, 1, 1);

            // score
            Score = new Span
            {
                FontFamily = FromResources<string>("RalewaySemiBold"),
                FontSize = 13
            };
            var scoreText = new FormattedString();
            scoreText.Spans.Add(new Span
            {
                Text = "Score: ",
                FontFamily = FromResources<string>("RalewayRegular"),
                FontSize = 13
            });
            scoreText.Spans.Add(Score);
            var scoreLabel = new Label
            {
                TextColor = darkGray,
                HorizontalOptions = LayoutOptions.Start,
                FormattedText = scoreText
            };
            AddToGrid(scoreLabel, 2, 1);

            // badge count
            BadgeCount = new Span
            {
                FontFamily = FromResources<string>("RalewaySemiBold"),
                FontSize = 13
            };
            var badgeText = new FormattedString();
            badgeText.Spans.Add(new Span
            {
                Text = "Badges: ",
                FontFamily = FromResources<string>("RalewayRegular"),
                FontSize = 13
            });
            badgeText.Spans.Add(BadgeCount);
            var badgeLabel = new Label
            {
                TextColor = darkGray,
                HorizontalOptions = LayoutOptions.Start,
                FormattedText = badgeText
            };
            AddToGrid(badgeLabel, 3, 1);

            // follow button
            FollowLayout = new AbsoluteLayout
            {
                Margin = new Thickness(0, 3, 0, 0),
                Padding = new Thickness(5),
                BackgroundColor = FromResources<Color>("BrightGreen")
            };
            FollowLabel = new Label
            {
                TextColor = Color.White,
                Text = "Follow",
                FontFamily = FromResources<string>("RalewaySemiBold"),
                FontSize = 16
            };
            AbsoluteLayout.SetLayoutBounds(FollowLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(FollowLabel, AbsoluteLayoutFlags.PositionProportional);
            FollowLayout.Children.Add(FollowLabel);
            AddToGrid(FollowLayout, 4, 0, 2);

            // badges header
            Label badgesHeaderLabel;
            HeaderBadgeLayout = CreateHeader("Badges", Badge_Tapped, out badgesHeaderLabel, out BadgeArrow);
            AddToGrid(HeaderBadgeLayout, 5, 0, 2);

            // about header
            Label aboutHeaderLabel;
            HeaderAboutLayout = CreateHeader("About", About_Tapped, out aboutHeaderLabel, out AboutArrow);
            HeaderAboutLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: profileToVisibility, converterParameter: "AboutHeader"));
            HeaderAboutLayout.SetBinding(VisualElement.IsEnabledProperty, new Binding(".", converter: profileToVisibility, converterParameter: "AboutHeader"));
            AddToGrid(HeaderAboutLayout, 6, 0, 2);

            // about details
            AboutLayout = new StackLayout
            {
                Margin = new Thickness(0, 3, 0, 0),
                IsVisible = false
            };
            Blog = new Label
            {
                TextColor = FromResources<Color>("BrightGreen"),
                FontSize = 13
            };
            Blog.SetBinding(Label.TextProperty, "Blog");
            Blog.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: profileToVisibility, converterParameter: "Blog"));
            Blog.SetBinding(VisualElement.IsEnabledProperty, new Binding(".", converter: profileToVisibility, converterParameter: "Blog"));
            var blogTap = new TapGestureRecognizer();
            blogTap.Tapped += Blog_Tapped;
            Blog.GestureRecognizers.Add(blogTap);
            AboutLayout.Children.Add(Blog);
            Statement = new Label
            {
                TextColor = darkGray,
                FontSize = 13
            };
            Statement.SetBinding(Label.TextProperty, "Statement");
            Statement.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: profileToVisibility, converterParameter: "Statement"));
            AboutLayout.Children.Add(Statement);
            AddToGrid(AboutLayout, 7, 0, 2);

            // ratings header
            Image ratingsArrow;
            HeaderDrunkListLayout = CreateHeader("View Ratings", DrunkList_Tapped, out DrunkListLabel, out ratingsArrow);
            AddToGrid(HeaderDrunkListLayout, 8, 0, 2);

            // reviews header
            HeaderRecentActLayout = CreateHeader("Their Reviews", RecentActivity_Tapped, out ReviewLabel, out RecentActArrow);
            AddToGrid(HeaderRecentActLayout, 9, 0, 2);

            // shown when there are no reviews
            NoRevsLabel = new Label
            {
                Text = "They have not reviewed any ciders yet",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = darkGray,
                FontSize = 20,
                Margin = new Thickness(5),
                IsVisible = false
            };
            AddToGrid(NoRevsLabel, 10, 0, 2);

            Content = MainLayout;
        }

        /// <summary>
        /// Creates a tappable section header with a title and an arrow.
        /// </summary>
        private Frame CreateHeader(string title, EventHandler tapped, out Label titleLabel, out Image arrow)
        {
            var headerContent = new RelativeLayout
            {
                BackgroundColor = FromResources<Color>("LightGray")
            };
            var tap = new TapGestureRecognizer();
            // The handler is attached to the whole header content, so a tap anywhere on it fires.
            tap.Tapped += tapped;
            headerContent.GestureRecognizers.Add(tap);

            titleLabel = new Label
            {
                Text = title,
                TextColor = FromResources<Color>("DarkGray"),
                FontSize = 20,
                Margin = new Thickness(5, 10, 5, 10)
            };
            // The title's X is 10% of the header width, e.g. 30 for a 300-wide header.
            headerContent.Children.Add(titleLabel, Constraint.RelativeToParent(parent => parent.Width * 0.1));

            arrow = new Image
            {
                Source = "arrowOrange.png",
                Aspect = Aspect.AspectFit,
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 10, 5, 10)
            };
            // The arrow's X is 35 units left of the right edge, e.g. 265 for a 300-wide header.
            headerContent.Children.Add(arrow, Constraint.RelativeToParent(parent => parent.Width - 35));

            // A 1-unit padding with a dark gray background around light gray content shows as a
            // thin border.
            return new Frame
            {
                Margin = new Thickness(0, 3, 0, 0),
                Padding = new Thickness(1),
                BackgroundColor = FromResources<Color>("DarkGray"),
                HasShadow = false,
                Content = headerContent
            };
        }

        /// <summary>
        /// Places a view in the main grid.
        /// </summary>
        private void AddToGrid(View view, int row, int column, int columnSpan = 1, int rowSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, columnSpan);
            Grid.SetRowSpan(view, rowSpan);
            MainLayout.Children.Add(view);
        }

        /// <summary>
        /// Looks up a value in the application resources.
        /// </summary>
        private static T FromResources<T>(string key)
        {
            var value = Application.Current.Resources[key];
            // An OnPlatform value is converted to the current platform's value; anything else is
            // cast directly and throws if it is not a T.
            return value is OnPlatform<T> onPlatform ? onPlatform : (T)value;
        }
    }
}
