#pragma warning disable RECS0108 // Warns about static fields in generic types
#pragma warning disable CA1506

using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.Model.Account;
using CalleVo.DataAccessLayer.CommunicationModel;
using CalleVo.Pages.Account;

namespace CalleVo.Pages.Account
{
    public partial class UserPageView : ContentView
    {
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::CalleVo.Pages.Account.UserPageView));
            MainLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "MainLayout");
            ProfilePicture = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::CalleVo.Infrastructure.ImageCircle>(this, "ProfilePicture");
            CountryLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "CountryLabel");
            Score = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Span>(this, "Score");
            BadgeCount = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Span>(this, "BadgeCount");
            FollowLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.AbsoluteLayout>(this, "FollowLayout");
            FollowLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "FollowLabel");
            HeaderBadgeLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "HeaderBadgeLayout");
            BadgeArrow = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "BadgeArrow");
            HeaderAboutLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "HeaderAboutLayout");
            AboutArrow = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "AboutArrow");
            AboutLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "AboutLayout");
            Blog = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "Blog");
            Statement = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "Statement");
            HeaderDrunkListLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "HeaderDrunkListLayout");
            DrunkListLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "DrunkListLabel");
            HeaderRecentActLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "HeaderRecentActLayout");
            ReviewLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "ReviewLabel");
            RecentActArrow = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "RecentActArrow");
            NoRevsLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "NoRevsLabel");
        }
    }
}
