/*
 * Adds a destructive "Remove User" context action to a leader cell; tapping it shows the host
 * page's activity indicator, awaits removal of the bound leader, then hides the indicator.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Pages;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CalleVo.Views
{
    public class PersonalLeaderViewCell : LeaderViewCell
    {
        public PersonalLeaderViewCell(IListContainer enclosingPage, IDataRepository data) : base(enclosingPage, data)
        {
            var menuItem = new MenuItem()
            {
                Text = "Remove User",
                IsDestructive = true 
            };
            menuItem.Clicked += async (sender, e) =>
            {
                enclosingPage.StartActivityIndicator();
                var leaderPage = _enclosingPage as LeaderPage;
                // BindingContext is read at tap time, so the leader removed is whatever item the
                // reused cell currently shows.
                await leaderPage.RemoveFollowedLeader(this.BindingContext as Leader);
                enclosingPage.StopActivityIndicator();
            };
            this.ContextActions.Add(menuItem);
        }
    }
}
