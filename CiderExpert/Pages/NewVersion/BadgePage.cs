/*
 * Shows a scrolling badge view for a profile, wrapped by the base page's activity-indicator
 * content and kept inside the iOS safe area. When a personal badge list is closed while the
 * current user has new badges, the page marks them seen and then broadcasts "UserSeenBadges".
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using CalleVo.Infrastructure;
using CalleVo.DataAccessLayer;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;


namespace CalleVo.Pages.NewVersion
{
    public class BadgePage : ContentPageBase
    {
        private PublicProfile _prof;
        /// <summary>
        /// Only when this is true does leaving the page mark badges seen.
        /// </summary>
        private bool _isPersonalBadgeList;
        public BadgePage(IDataRepository data, PublicProfile prof, bool isPersonalBagdeList) : base("BadgePage", data)
        {
            _prof = prof;
            _isPersonalBadgeList = isPersonalBagdeList;

            var sv = new ScrollView()
            {
                Content = new BadgeView(data, prof, isPersonalBagdeList, this),
            };

            SetContentWithActivityIndicator(sv, false);
            On<iOS>().SetUseSafeArea(true);
        }


        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
            if(_isPersonalBadgeList && _data.CurrentUser.HasNewBadges)
            {
                // The message below is sent only after this await completes.
                await _data.CurrentUser.MarkBadgesSeen(_data, _prof);
                Xamarin.Forms.MessagingCenter.Send<BadgePage>(this, "UserSeenBadges");
            }
        }
    }
}
