/*
 * Builds a three-column grid of badge tiles for a profile and ends it with a Done button that
 * closes the modal page. Earned badges are first reduced to the highest level in each category.
 * For a personal list, unearned badges follow them. SetupBadgeGrid shares a column counter with
 * the constructor by ref, so tiles fill each row left to right before a new row starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using Xamarin.Forms;
using Image = Xamarin.Forms.Image;
using Label = Xamarin.Forms.Label;

namespace CalleVo.Pages.NewVersion
{
    public partial class BadgeView : ContentView
    {
        private readonly BadgePage _enclosingPage;
        private readonly bool _isPersonalBadgeList;
        private bool _hasNewBadges = false;

        public BadgeView(IDataRepository data, PublicProfile prof, bool isPersonalBagdeList, BadgePage enclosingPage)
        {
            _enclosingPage = enclosingPage;
            InitializeComponent();
            _isPersonalBadgeList = isPersonalBagdeList;
            // The header gets the marker only for a personal list, and only when the current user
            // has new badges.
            _hasNewBadges = isPersonalBagdeList && data.CurrentUser.HasNewBadges;
            if (_hasNewBadges)
            {
                Header.Text += "  NEW!";
            }

            var combinedBadges = new List<PublicProfile.UserBadge>();
            var badges = new List<PublicProfile.UserBadge>();
            badges.AddRange(prof.Badges.OrderBy(b => b.Category));
            // Each pass keeps one badge for the first remaining category and removes every badge
            // of that category, so the loop always ends. For example, levels 1 and 3 of one
            // category leave only the level 3 badge.
            while (badges.Count > 0)
            {
                var cat = badges[0].Category;
                // The comparison is strict, so on equal levels the later badge wins.
                var highestBadge = badges.Where(b => b.Category == cat).Aggregate((b1, b2) => b1.Level > b2.Level ? b1 : b2);
                combinedBadges.Add(highestBadge);
                badges.RemoveAll(b => b.Category == cat);
            }



            // This is the next column index, from 0 to 2, and it is updated by every
            // SetupBadgeGrid call.
            int count = 0;

            foreach (var badge in combinedBadges)
            {
                SetupBadgeGrid(badge, ref count, true);

            }
            if (_isPersonalBadgeList && prof.UnearnedBadges != null)
            {
                foreach (var badge in prof.UnearnedBadges)
                {
                    SetupBadgeGrid(badge, ref count, false);
                }
            }
            // An extra auto-height row below all tiles holds the Done button.
            GridBadges.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Grid.SetRow(DoneBtn, GridBadges.RowDefinitions.Count - 1);
            var doneGtr = new TapGestureRecognizer();
            // Closing goes through the enclosing page, which hosts this view modally.
            doneGtr.Tapped += async (a, b) => { await _enclosingPage.Navigation.PopModalAsync(); };
            DoneBtn.GestureRecognizers.Add(doneGtr);

        }

        private void BadgeImg_Tapped(object sender, PublicProfile.UserBadge badge)
        {
            // Unearned is set by SetupBadgeGrid for badges shown in the unearned section.
            var title = !badge.Unearned ? badge.Category : string.Format("{0} (You have not earned this yet)", badge.Category);
            _enclosingPage.DisplayAlert(title, badge.Desc, "Ok");
        }

        private void SetupBadgeGrid(PublicProfile.UserBadge badge, ref int count, bool displayEarned)
        {
            var img = new Image { Source = ImageProcessor.GetImage(badge.ImageUrl), HeightRequest = 70, WidthRequest = 70 };
            var imgGtr = new TapGestureRecognizer();
            imgGtr.Tapped += (a, b) =>
            {
                BadgeImg_Tapped(a, badge);
            };
            img.GestureRecognizers.Add(imgGtr);
            var stk = new StackLayout
            {
                Children =
                {
                    img,
                    new Label {Text = badge.Category, HorizontalOptions = LayoutOptions.Center}
                }
            };
            if (displayEarned)
            {
                stk.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span{Text="Level "},
                            new Span{Text=badge.Level.ToString()}
                        }
                    }
                });
                // The NEW! line appears only on personal lists, for earned badges not yet
                // notified.
                if (_isPersonalBadgeList && !badge.HasBeenNotified)
                {
                    stk.Children.Add(new Label { Text = "NEW!", HorizontalTextAlignment = TextAlignment.Center });
                }
            }
            else
            {
                // This marks the badge object itself, so the tap alert titles it as not earned.
                badge.Unearned = true;

            }
            // Column 0 opens a new row; columns 1 and 2 reuse the last row.
            if (count == 0)
            {
                GridBadges.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                GridBadges.Children.Add(stk, 0, GridBadges.RowDefinitions.Count - 1);

            }
            else
            {
                GridBadges.Children.Add(stk, count, GridBadges.RowDefinitions.Count - 1);
            }
            // The column cycles 0, 1, 2, 0, so the fourth tile starts a second row.
            count = count == 2 ? count = 0 : count + 1;
        }
    }
}
