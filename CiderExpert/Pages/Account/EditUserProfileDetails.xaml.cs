/*
 * Edits the signed-in user's public profile: username, blog, about text, country/state/city,
 * location privacy, drunk-list visibility and the local start page. The constructor fills the
 * controls from the profile and current user, runs the country handler once to build the state
 * controls, and only then wires the events. The country and state handlers share one semaphore so
 * that picker changes made in code do not re-enter the other handler. Save validates the input and
 * builds an AccountUpdateModel in which the location, privacy and visibility flags are set only
 * for changed values. It then sends the model and, on success, stores the start page, may force a
 * new login after a rename, and pops the modal page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Model;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace CalleVo.Pages.Account
{
    public partial class EditUserProfileDetails : ContentPage
    {
        private readonly IDataRepository _data;
        private readonly PublicProfile _profile;
        private readonly EditUserProfileDetailsViewModel _viewModel;
        /// <summary>
        /// Country currently chosen in the picker; on save it is compared with _profile.CountryId
        /// to decide whether country, state and city are all sent.
        /// </summary>
        private int _updatedCountryID;
        private readonly DataAccessLayer.JsonModel.CountryInfoModel[] _countries;

        /// <summary>
        /// Abbreviation of the chosen state; an empty string stands for the "Unknown" picker entry.
        /// </summary>
        private string _updatedStateAbbrev;
        private DataAccessLayer.JsonModel.StatesInCountryInfoModel _currentStates;
        /// <summary>
        /// Mirrors DrunkListPicker.SelectedIndex; on save it is compared with the current user's
        /// stored value.
        /// </summary>
        int _drunkListVisibility;

        /// <summary>
        /// Taken with Wait(0), so a busy lock makes a handler return at once. CountryPickerChanged
        /// sets StatePicker.SelectedIndex while rebuilding, which raises PropertyChanged; without
        /// this lock StatePickerChanged would run mid-rebuild, clear the city and overwrite the
        /// abbreviation.
        /// </summary>
        private SemaphoreSlim _stateEditLock = new SemaphoreSlim(1);

        /// <summary>
        /// Makes a second Save tap return while the first save is still awaiting.
        /// </summary>
        private SemaphoreSlim _saveLock = new SemaphoreSlim(1);

        public EditUserProfileDetails(IDataRepository data, PublicProfile profile)
        {
            _data = data;
            _profile = profile;

            _viewModel = new EditUserProfileDetailsViewModel()
            {
                BlogUrl = _profile.Blog,
                About = _profile.Statement
            };
            // Only blog and about go through the view model; every other field is read straight
            // from its control.
            BindingContext = _viewModel;

            InitializeComponent();

            // iPhoneX-safe
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            _countries = _data.GetCountryList().OrderBy(c => c.Name).ToArray();

            _updatedCountryID = profile.CountryId;
            // A CountryId of 0 counts as unset. The fallback is the country abbreviated "Unknown",
            // else the one with Id 1; First throws if neither exists.
            if (_updatedCountryID == 0)
                _updatedCountryID = _countries.FirstOrDefault(c => c.Abbrev == "Unknown")?.Id ?? _countries.First(c => c.Id == 1).Id;
            int index = 0;
            foreach (var country in _countries)
            {
                CountryPicker.Items.Add(country.Name);
                if (country.Id == _updatedCountryID)
                    CountryPicker.SelectedIndex = index;
                index++;
            }

            // Must be set before the initial CountryPickerChanged call so the rebuilt state picker
            // can preselect it, or so the text entry can show it.
            _updatedStateAbbrev = profile.State;

            // Init state/province picker based on the user's country
            CountryPickerChanged(null, null);

            // Hookup events
            CountryPicker.SelectedIndexChanged += CountryPickerChanged;
            // PropertyChanged fires for every property of the picker, not just the selection, so
            // StatePickerChanged filters for itself.
            StatePicker.PropertyChanged += StatePickerChanged;

            // Fill in the other stuff
            CityEntry.Text = _profile.City;
            NameEntry.Text = _profile.Username;
            DisplayCurLocPicker.Items.Add("No");
            DisplayCurLocPicker.Items.Add("Yes");
            // "No" (index 0) means ShowOnlyMyCountry is false and "Yes" (index 1) means true;
            // UpdateAccountModelWithUserLocInfo relies on this mapping.
            if (!_data.CurrentUser.ShowOnlyMyCountry)
                DisplayCurLocPicker.SelectedIndex = 0;
            else
                DisplayCurLocPicker.SelectedIndex = 1;

            foreach (var option in SettingsView.DrunkListVisibilityOptions)
                DrunkListPicker.Items.Add(option);
            // The stored visibility value is used directly as an index into
            // DrunkListVisibilityOptions.
            DrunkListPicker.SelectedIndex = _drunkListVisibility = _data.CurrentUser.DrunkListVisibility;
            DrunkListPicker.SelectedIndexChanged += (a, b) =>
            {
                _drunkListVisibility = DrunkListPicker.SelectedIndex;
            };

            StartPagePicker.Items.Add("Activity");
            StartPagePicker.Items.Add("Cider Home");
            // Any stored value other than "Activity", including no value, selects Cider Home.
            var sp = CEServiceResolver.LocalSettings.LookupSetting("StartPage");
            if (sp == "Activity")
                StartPagePicker.SelectedIndex = 0;
            else
                StartPagePicker.SelectedIndex = 1;

            CancelBtn.Clicked += async (sender, e) => await PopPage();
            SaveBtn.Clicked += SaveBtn_Clicked;
        }

        /// <summary>
        /// Maps the picker text to the stored key, so "Cider Home" is saved as "CiderHome". The
        /// constructor reads that as "not Activity" and selects Cider Home again. It is called only
        /// after the server accepts the update.
        /// </summary>
        private void UpdateStartPageOption()
        {
            var sp = StartPagePicker.Items[StartPagePicker.SelectedIndex];
            if (sp == "Activity")
                CEServiceResolver.LocalSettings.AddSetting("StartPage", "Activity");
            else if (sp == "Cider Home")
                CEServiceResolver.LocalSettings.AddSetting("StartPage", "CiderHome");
        }

        public void CountryPickerChanged(object sender, EventArgs args)
        {
            if (!_stateEditLock.Wait(0)) return;

            try
            {
                // On the constructor's call this equals the profile country, so a text-entry
                // country keeps its saved state text instead of being cleared.
                var oldCountryId = _updatedCountryID;

                var selectedCountry = CountryPicker.Items[CountryPicker.SelectedIndex];
                // The lookup is by display name, and First throws if no country has that name.
                var country = _countries.First(c => c.Name == selectedCountry);
                _updatedCountryID = country.Id;

                _currentStates = _data.GetStatesForCountry(_updatedCountryID);
                if (_currentStates == null || _currentStates.States == null ||
                    _currentStates.States.Count() == 0)
                {
                    // No known state/province data for this country, use a text entry
                    StateEntryLabel.Text = "State/Province";
                    StatePicker.IsVisible = false;
                    StateEntry.IsVisible = true;
                    if (oldCountryId == _updatedCountryID)
                        StateEntry.Text = _updatedStateAbbrev;
                    else
                        StateEntry.Text = "";
                }
                else if (oldCountryId != _updatedCountryID || !StatePicker.Items.Any())
                {
                    // Fill in the state/province picker for the new location
                    StateEntryLabel.Text = _currentStates.StateTerm;
                    // A rebuild happens only when the country changed or the picker is still
                    // empty; otherwise the current selection is kept. Index 0 is "Unknown". For
                    // example, states [A, B] give the items Unknown, A, B; if B's abbreviation
                    // matches the saved one, SelectedIndex becomes 2.
                    StatePicker.Items.Clear();
                    StatePicker.Items.Add("Unknown");
                    StatePicker.SelectedIndex = 0;
                    var index = 1;
                    bool loggedBogusState = false;
                    foreach (var state in _currentStates.States)
                    {
                        if (state.Name != null)
                        {
                            StatePicker.Items.Add(state.Name);
                            if (state.Abbrev == _updatedStateAbbrev)
                            {
                                StatePicker.SelectedIndex = index;
                            }
                        }
                        else if (!loggedBogusState)
                        {
                            // States with a null name are left out of the picker and reported at
                            // most once per rebuild, with the counts attached.
                            loggedBogusState = true;
                            var dict = new Dictionary<string, string>()
                            {
                                { "CountryId", _updatedCountryID.ToString() },
                                { "State term", _currentStates.StateTerm },
                                { "State count", _currentStates.States.Count().ToString() },
                                { "Null state count", _currentStates.States.Count(st => st.Name == null).ToString() }
                            };

                            _data.ReportException("null in state list", new Exception("null state"),
                                ErrorSeverity.Warning, dict);
                        }
                        index++;
                    }

                    // If no state matched, "Unknown" stays selected and the abbreviation is
                    // cleared, so a previous country's state is not saved.
                    if (StatePicker.SelectedIndex == 0)
                        _updatedStateAbbrev = "";

                    StatePicker.IsVisible = true;
                    StateEntry.IsVisible = false;
                }

                // The saved city comes back only when the selection returns to the profile's own
                // country.
                if (_updatedCountryID == _profile.CountryId)
                    CityEntry.Text = _profile.City;
                else
                    CityEntry.Text = "";
            }
            finally
            {
                // Released in finally so that an exception cannot leave the lock held and silence
                // every later picker change.
                _stateEditLock.Release();
            }
        }

        public void StatePickerChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // This also returns while CountryPickerChanged holds the lock, so selections made
            // during a rebuild are ignored.
            if (!_stateEditLock.Wait(0)) return;
            try
            {
                // A hidden picker means the country uses the free-text state entry.
                if (!StatePicker.Items.Any() || StatePicker.IsVisible == false) return;

                if (StatePicker.SelectedIndex == 0)
                {
                    _updatedStateAbbrev = "";
                    return;
                }

                var selectedState = StatePicker.Items[StatePicker.SelectedIndex];
                // Maps the chosen name back to its abbreviation; picking a different state clears
                // the city.
                var abbrev = _currentStates.States.FirstOrDefault(s => s.Name == selectedState).Abbrev;
                if (abbrev != _updatedStateAbbrev)
                    CityEntry.Text = "";
                _updatedStateAbbrev = abbrev;
            }
            finally
            {
                _stateEditLock.Release();
            }
        }

        private async void SaveBtn_Clicked(object sender, EventArgs e)
        {
            if (!_saveLock.Wait(0)) return;
            try
            {
                bool editUsername = false;
                // The username is trimmed before comparison, so an unchanged name skips validation
                // and is not sent.
                string trimmedUsername = NameEntry.Text.Trim();
                if (trimmedUsername != _profile.Username)
                {
                    editUsername = true;
                    if (!await ValidateUserName(trimmedUsername)) return;
                }

                // Returns null after showing its own alert, in which case nothing is sent.
                var model = await ValidateAccountDetails();

                if (model != null)
                {
                    if (editUsername)
                    {
                        model.ChangeUsername = true;
                        model.NewUsername = trimmedUsername;
                    }

                    var result = await _data.UpdateUserAccountAsync(_data.CurrentUser.AccountUpdate, model, _profile, awaitServerResponse: true);
                    if (result == CEReturnCode.Ok)
                    {
                        UpdateStartPageOption();

                        if (editUsername)
                        {
                            // After a rename the cached token is revalidated. Any result other
                            // than "Success" replaces MainPage with the login page and returns
                            // without popping this page.
                            var validationRes = await _data.RevalidateUserWithCachedToken();
                            if (validationRes.ToString() != "Success")
                            {
                                await DisplayAlert("Username and details saved",
                                    "Awesome, you have to login again", "Ok");
                                Application.Current.MainPage = new LoginPageNew(_data.GetLoginMgr());
                                return;
                            }
                        }

                        await DisplayAlert("Username and details saved",
                                "Awesome, thanks for letting people know!", "Ok");
                        await PopPage();
                    }
                    else if (result == CEReturnCode.Conflict)
                    {
                        // Conflict is treated as the new username already being taken.
                        await DisplayAlert("Error saving username", "Username already exist", "Ok");
                    }
                    else
                    {
                        await DisplayAlert("Oops", "Something went wrong. Please check your network connection " +
                            "and try again, or try again later.", "Ok");
                    }
                }
            }
            finally
            {
                _saveLock.Release();
            }
        }

        /// <summary>
        /// The checks run in order, and the first failure alerts and returns false. Lengths 3 to 25
        /// pass: "ab" fails, "abc" passes and 26 characters fail.
        /// </summary>
        private async Task<bool> ValidateUserName(string trimedUserName)
        {
            bool success = false;
            if (trimedUserName.Length < 3)
            {
                await DisplayAlert("Error", "Username must be more than 3 characters long", "Ok");
                return success;
            }

            if (trimedUserName.Length > 25)
            {
                await DisplayAlert("Error", "Username must be less than 25 characters long", "Ok");
                return success;
            }

            if (trimedUserName.Contains(" "))
            {
                await DisplayAlert("Error", "Username cannot contain any whitespace", "Ok");
                return success;
            }

            // char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII.
            bool isValidChar = trimedUserName.ToCharArray(0,trimedUserName.Length).All(c => char.IsLetterOrDigit(c) || c == '_' || c=='-');
            if (!isValidChar)
            {
                await DisplayAlert("Error", "Username can only contain numbers,letters, underscores and dashes", "Ok");
                return success;
            }

            success = true;
            return success;
        }

        /// <summary>
        /// The blog and statement flags are always set. A blank blog field therefore sends
        /// ChangeBlogUrl with NewBlogUrl left unset.
        /// </summary>
        private async Task<DataAccessLayer.JsonModel.AccountUpdateModel> ValidateAccountDetails()
        {
            var model = new DataAccessLayer.JsonModel.AccountUpdateModel();
            if (!string.IsNullOrWhiteSpace(_viewModel.BlogUrl))
            {
                string newBlog = StringUtils.GetValidUrlFromString(_viewModel.BlogUrl);
                // A null result from GetValidUrlFromString is treated as an invalid URL.
                if (newBlog == null)
                {
                    await DisplayAlert("Oops", "That doesn't look like a valid URL to me. Please fix the blog URL and try again.", "Ok");
                    return null;
                }
                model.NewBlogUrl = newBlog;
            }
            model.ChangeBlogUrl = true;

            // Exactly 1000 characters passes; 1001 is rejected.
            if (_viewModel.About != null && _viewModel.About.Length > 1000)
            {
                await DisplayAlert("About too long", "Please keep your About statement to 1000 characters, or maybe start your own blog?", "Ok");
                return null;
            }

            model.ChangeStatement = true;
            model.NewStatement = _viewModel.About;

            UpdateAccountModelWithUserLocInfo(model);

            // The flag is set only when the picker differs from the current user's stored value.
            model.ChangeDrunkListVisibility = !(_data.CurrentUser.DrunkListVisibility == _drunkListVisibility);
            if (model.ChangeDrunkListVisibility)
                model.NewDrunkListVisibility = _drunkListVisibility;

            return model;
        }

        /// <summary>
        /// Pops only when this page is on top of the modal stack; otherwise nothing happens.
        /// </summary>
        private async Task PopPage()
        {
            var topOfStack = Navigation.ModalStack.LastOrDefault();
            if (topOfStack == this)
                await Navigation.PopModalAsync();
        }


        /// <summary>
        /// A country change sends country, state and city together. In the same country, a state
        /// change sends state and city; otherwise a changed city is sent alone.
        /// </summary>
        private void UpdateAccountModelWithUserLocInfo(DataAccessLayer.JsonModel.AccountUpdateModel model)
        {
            // Updated demographics - if anything changed
            if (_updatedCountryID != _profile.CountryId)
            {
                model.ChangeCountry = true;
                model.ChangeState = true;
                model.ChangeCity = true;
                model.NewCountryId = _updatedCountryID;
                // The visible control decides the state's source: the picker's abbreviation or the
                // free-text entry.
                if (StatePicker.IsVisible)
                {
                    model.NewState = _updatedStateAbbrev;
                }
                else
                {
                    model.NewState = StateEntry.Text;
                }
                model.NewCity = CityEntry.Text;
            }
            else
            {
                if (StatePicker.IsVisible && _updatedStateAbbrev != _profile.State)
                {
                    model.ChangeState = true;
                    model.ChangeCity = true;
                    model.NewState = _updatedStateAbbrev;
                    model.NewCity = CityEntry.Text;
                }
                else if (StateEntry.IsVisible && StateEntry.Text != _profile.State)
                {
                    model.ChangeState = true;
                    model.ChangeCity = true;
                    model.NewState = StateEntry.Text;
                    model.NewCity = CityEntry.Text;
                }
                else if (CityEntry.Text != _profile.City)
                {
                    model.ChangeCity = true;
                    model.NewCity = CityEntry.Text;
                }
            }

            // Privacy settings
            if (!_data.CurrentUser.ShowOnlyMyCountry && DisplayCurLocPicker.SelectedIndex == 1 ||
                _data.CurrentUser.ShowOnlyMyCountry && DisplayCurLocPicker.SelectedIndex == 0)
            {
                model.ChangePrivacyOptions = true;
                model.NewShowOnlyMyCountry = DisplayCurLocPicker.SelectedIndex == 0 ? false : true;
            }
        }
    }
}
