/*
 * Shows a leaderboard inside a page. It switches between a public ranking and a personal
 * "following" list, and lets the user follow someone by name or send an invitation. The
 * constructor binds the view to itself and renders the new LeaderBoard instance. It then
 * subscribes to the repository's OnLeaderBoardUpdate event and requests the board on a background
 * task, and each update comes back through Refresh on the main thread. Refresh keeps the latest
 * board and rebuilds the bound Leaders collection from the list that ShowFollowing selects, sorted
 * by position.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using CalleVo.DataAccessLayer;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.Pages.Account;
using System.Text;
using System.Linq;
using CalleVo.DataAccessLayer.Infrastructure;
using Xamarin.Essentials;
using System.Threading;
using System.Net.Http;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.Views
{
public partial class LeaderboardView : ContentView
{

    /// <summary>
    /// Latest board received. Refresh replaces it only when given a non-null board, and the two tap
    /// handlers read it.
    /// </summary>
    private LeaderBoard _leaderBoard;
    private IListContainer _enclosingPage;
    private IDataRepository _data;


    private Color _inactiveBackground = (Color)Application.Current.Resources["InactiveBackgroundColor"];
    private Color _activeBackground = (Color)Application.Current.Resources["ActiveBackgroundColor"];
    /// <summary>
    /// Count of one, shared by AddUser_Clicked and InviteBtn_Clicked. Both try WaitAsync(0), so a
    /// tap while either is running is dropped rather than queued.
    /// </summary>
    private SemaphoreSlim _lock = new SemaphoreSlim(1);

    public ObservableCollection<Leader> Leaders
    {
        get; set;
    }

    private bool _showFollowing;

    public bool ShowFollowing
    {
        get
        {
            return _showFollowing;
        }
        set
        {
            // Both colour properties are computed from ShowFollowing, so they are raised here, and
            // only when the flag really changed, so the tab backgrounds repaint.
            if (SetMonitoredProperty(ref _showFollowing, value, nameof(ShowFollowing)))
            {
                OnPropertyChanged(nameof(PubBackgroundColor));
                OnPropertyChanged(nameof(FollBackgroundColor));
            }
        }
    }
    /// <summary>
    /// Uses the default equality comparer and returns false without raising anything when the value
    /// is unchanged. Otherwise it stores the value and raises PropertyChanged.
    /// </summary>
    protected bool SetMonitoredProperty<T>(ref T field, T value, string propertyName)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;

        // We have a change in backing store.
        field = value;

        // Fire PropertyChanged for caller.
        OnPropertyChanged(propertyName);

        // Return true to the caller that we updated the backing store.
        return true;
    }

    /// <summary>
    /// With ShowFollowing false, the public tab gets the active background and the following tab
    /// the inactive one. FollBackgroundColor is the mirror image.
    /// </summary>
    public Color PubBackgroundColor
    {
        get
        {
            return ShowFollowing ? _inactiveBackground : _activeBackground;
        }
    }

    public Color FollBackgroundColor
    {
        get
        {
            return ShowFollowing ? _activeBackground : _inactiveBackground;
        }
    }

    public Label LabelPublic
    {
        get
        {
            return LabelPub;
        }
    }

    public Label LabelFollowing
    {
        get
        {
            return LabelFoll;
        }
    }

    public LeaderboardView(IDataRepository dataRepository, IListContainer enclosingPage)
    {
        BindingContext = this; // this makes the xaml bindings refer to this object, e.g. {Binding ShowFollowing}

        _data = dataRepository;
        _leaderBoard = new LeaderBoard();
        _enclosingPage = enclosingPage;

        Leaders = new ObservableCollection<Leader>();

        InitializeComponent();
        LeaderListView.ItemsSource = Leaders;
        LeaderListView.ItemTemplate = new ListViewLeaderBoardDataTemplateSelector(enclosingPage, dataRepository);

        // The field already defaults to false, so this raises no change event. Refresh then fills
        // the public list.
        ShowFollowing = false;
        Refresh();

        // Refresh has just stopped the indicator, so it is started here and stops again when the
        // update arrives and calls Refresh.
        _enclosingPage.StartActivityIndicator();

        // Subscribing before the request starts means an update raised by GetLeaderBoard is
        // caught.
        dataRepository.OnLeaderBoardUpdate += DataRepository_OnLeaderBoardUpdate;
        // Runs on the thread pool, so the constructor returns without waiting for the network.
        Task.Run(async () => { await InitializeLeaderboard(); });

    }

    /// <summary>
    /// Inits the leaderboards
    /// </summary>
    /// <returns></returns>
    private async Task InitializeLeaderboard()
    {

        // get the initial leaderboards
        await _data.GetLeaderBoard().ConfigureAwait(false);

    }

    /// <summary>
    /// Refreshes the view if the data is updated
    /// </summary>
    /// <param name="leaderBoard"></param>
    private void DataRepository_OnLeaderBoardUpdate(LeaderBoard leaderBoard)
    {
        // The event may be raised off the UI thread. Refresh changes the ObservableCollection
        // bound to the ListView, so the call is moved to the main thread.
        Device.BeginInvokeOnMainThread(() =>
        {
            Refresh(leaderBoard);
        });
    }

    // Handle the attempt to visit another user's profile by setting up the correct view
    // and pushing navigation to the stack.
    async void LeaderListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // Clearing the selection in the finally block raises this event again with a null item,
        // which returns here.
        Leader leader = e.SelectedItem as Leader;
        if (leader == null) { return; }

        string errorTitle = null, errorDescription = null;
        // If the enclosing page refuses the tap lock, the handler does nothing at all, not even an
        // alert.
        if (_enclosingPage.AcquireTapLock())
        {
            _enclosingPage.StartActivityIndicator();
            try
            {
                // Construct the profile data
                CEStatus<PublicProfile> profileResult = await leader.GetUserProfile(_data);
                if (profileResult.Result != null)
                {
                    UserPage detailsPage = await UserPage.CreatePage(_data, profileResult.Result);
                    await _enclosingPage.PushAsync(detailsPage);
                }
                else
                {
                    errorTitle = "Problem loading user profile";
                    // A non-blank message from the result replaces the generic title.
                    if (!string.IsNullOrWhiteSpace(profileResult.ErrorMessage)) errorTitle = profileResult.ErrorMessage;
                    errorDescription = "Please try again or restart the app";

                    if (profileResult.ErrorCode == CEReturnCode.NULL_RESPONSE)
                        errorDescription = "Okay"; // this one is only a notification
                }
            }
            catch (TaskCanceledException tcx)
            {
                // A cancelled task is treated and reported as a network timeout.
                errorTitle = "Network problem";
                errorDescription = "Unable to contact server, please try again";
                _enclosingPage.ReportException("NetworkTimeout", tcx);
            }
            catch (Exception ex)
            {
                errorTitle = "Problem loading user profile";
                errorDescription = "Please try again or restart the app";
                _enclosingPage.ReportException("OtherUserProfileLoadingProblem", ex);
            }
            finally
            {
                // Runs on every path, so the lock and indicator are released even when loading
                // throws.
                _enclosingPage.ReleaseTapLock();
                _enclosingPage.StopActivityIndicator();
                // when you navigate back you do not want the item to be 'selected'; in our case the item details pane is 'selected'
                if (sender is ListView) (sender as ListView).SelectedItem = null;
            }

            // Notify about any errors
            if (errorTitle != null)
            {
                // The alert is awaited only after the tap lock has been released, so the list is
                // usable again once it is dismissed.
                await _enclosingPage.DisplayAlert(errorTitle, errorDescription, "Ok");
            }

        }
    }

    public void PublicBtn_Tapped(object sender, EventArgs e)
    {
        // The list is rebuilt from scratch on each call, ordered by ascending position.
        Leaders.Clear();

        foreach (Leader l in _leaderBoard.entries.OrderBy(l => l.position))
            Leaders.Add(l);

        // Set after filling, so the tab colours change once the rows are in place.
        ShowFollowing = false;
    }

    public void FollowingBtn_Tapped(object sender, EventArgs e)
    {
        Leaders.Clear();

        foreach (Leader l in _leaderBoard.personal.OrderBy(l => l.position))
            Leaders.Add(l);

        ShowFollowing = true;
    }

    /// <summary>
    /// Passing null keeps the stored board, so Refresh() simply re-renders the current tab.
    /// </summary>
    public void Refresh(LeaderBoard leaderBoard = null)
    {
        _enclosingPage.StopActivityIndicator();

        if (leaderBoard != null)
            _leaderBoard = leaderBoard;

        if (ShowFollowing)
            FollowingBtn_Tapped(null, null);
        else
            PublicBtn_Tapped(null, null);
    }

    async void AddUser_Clicked(object sender, EventArgs e)
    {
        // A zero timeout returns false at once if the other action holds the lock.
        if (await _lock.WaitAsync(0))
        {


            try
            {
                string user = AddUser_Entry.Text;

                // Blank or whitespace input shows an alert and returns. The finally block still
                // releases the lock.
                if (string.IsNullOrWhiteSpace(user))
                {
                    await _enclosingPage.DisplayAlert("Error", "Please enter a username", "Ok");
                    return;
                }

                // A null result is taken to mean the user was not found.
                List<Leader> personalLeaders = await _data.FollowOrUnfollowUserByNameAsync(true, user, 0);

                if (personalLeaders == null)
                {
                    await _enclosingPage.DisplayAlert("Error", "User not found", "Ok");
                }
                else
                {
                    await _enclosingPage.DisplayAlert("User added", user + " added to your personal leader board!", "Ok");
                    // Re-renders the stored board. The list returned above is not applied here.
                    Refresh();
                }
            }
            finally
            {
                _lock.Release();
            }
        }
    }

    async void InviteBtn_Clicked(object sender, EventArgs e)
    {
        if (await _lock.WaitAsync(0))
        {
            try
            {
                ILocalFile fileHandler = DependencyService.Get<ILocalFile>();
                string text = TextToInviteFriend(_data.CurrentUser.InviteCode, _data.CurrentUser.InviteRegistrationUrl);
                // When the email cannot be sent, the registration URL is shown in an alert so the
                // user can share it by hand.
                bool canSendEmail = fileHandler.SendFileToEmail(text, "Invitation to Join Cider Expert");

                if (!canSendEmail)
                    await _enclosingPage.DisplayAlert("Your invitation link", "Send this link \"" + _data.CurrentUser.InviteRegistrationUrl + "\" to your friends", "Ok");
            }
            finally
            {
                _lock.Release();
            }
        }
    }

    /// <summary>
    /// Builds the invitation text. With both a code and a URL, it is the header, the code line,
    /// "OR" and the link line. With only a URL, the header is followed directly by the link line.
    /// With neither, only the header remains.
    /// </summary>
    private string TextToInviteFriend(string code, string registrationUrl)
    {
        StringBuilder b = new StringBuilder();
        b.Append("Join Cider Expert!\n");
        if (code != null)
        {
            b.Append("Use the following code when registering for a profile\n");
            b.Append(code);
        }
        if (registrationUrl != null)
        {
            if (code != null)
            {
                b.Append("\nOR\n");
            }
            b.Append("Use the following link to register for an account:\n");
            b.Append(registrationUrl);
        }
        return b.ToString();
    }
}
}
