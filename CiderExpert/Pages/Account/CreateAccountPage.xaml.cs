/*
 * Collects a username, email, password with confirmation, birth year and country on a
 * Xamarin.Forms page, checks them, and sends a registration model through the login manager.
 * HandleCreateAccount drives the flow. It calls the Validate methods in turn, and each one writes
 * its message into a shared error string passed by ref, so the first failure stops the chain.
 * After a successful registration, an email already stored in local settings leads straight into
 * LoginUser. Any other email returns the user to the login page to confirm by mail. A single-slot
 * semaphore, tried without waiting, stops a second tap or a navigation from running while a
 * submission holds it.
 */
using EmailValidation;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.Pages.NewVersion;

namespace CalleVo.Pages.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountPage : ContentPage
    {
        ILoginManager _loginManager;
        List<CountryInfoModel> _countryList;
        /// <summary>
        /// The initial count is 1 and callers use Wait(0), so only one caller gets through at a
        /// time and any other returns false at once instead of blocking.
        /// </summary>
        SemaphoreSlim _lock = new SemaphoreSlim(1);
        List<string> _userEmailsOnApp;
        /// <summary>
        /// ValidateEmail sets this, and HandleCreateAccount reads it later when building the
        /// registration model, so ValidateEmail must run before the model is built.
        /// </summary>
        bool _selectedEmailIsUserEmailOnApp;

        public CreateAccountPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only this constructor sets the manager, country list and stored emails. Picker items are
        /// added in list order, and the picked name is later mapped back to its country by name.
        /// </summary>
        public CreateAccountPage(LocationMetadataApiModel locMetadata, ILoginManager loginManager)
        {
            InitializeComponent();
            _loginManager = loginManager;
            _countryList = locMetadata.Countries.ToList();
            _userEmailsOnApp = App.LocalSettings.GetUserEmails();
            if (_userEmailsOnApp.Count() > 0)
            {
                EmailEntry.Text = _userEmailsOnApp[0];
            }
            foreach (var c in _countryList)
            {
                CountryPicker.Items.Add(c.Name);
            }
        }

        /// <summary>
        /// Returns immediately if a submission or navigation already holds the lock. The country
        /// check runs first and shows its own alert. The other validators run in the order
        /// username, email, password, birth year.
        /// </summary>
        private async void HandleCreateAccount(object sender, EventArgs e)
        {
            if (!_lock.Wait(0))
                return;

            try
            {
                // Every early return below still passes through finally, which releases the lock
                // and hides the activity indicator.
                string errorMessage = "";
                DateTime yearOfBirth = DateTime.MinValue;

                if (CountryPicker.SelectedIndex < 0)
                {
                    errorMessage = "Please pick a value for Country";
                    await DisplayAlert("Error", errorMessage, "Ok");
                    return;
                }
                var selectedCountry = CountryPicker.Items[CountryPicker.SelectedIndex];
                // Matching is by name, so if two countries share a name, the first one in the list
                // is used.
                var countryInfoModel = _countryList.FirstOrDefault(c => c.Name == selectedCountry);

                bool isValid = ValidateUsername(ref errorMessage);
                if (isValid)
                    isValid = ValidateEmail(ref errorMessage);
                if (isValid)
                    isValid = ValidatePassword(ref errorMessage);
                if (isValid)
                    isValid = ValidateYearOfBirth(countryInfoModel, ref yearOfBirth, ref errorMessage);

                if (!isValid)
                {
                    await DisplayAlert("Error", errorMessage, "Ok");
                    return;
                }

                // Username and email are trimmed here, just as the validators trimmed them before
                // checking. The password is sent exactly as typed, including any spaces.
                var regModel = new RegisterApiModel()
                {
                    UserName = UsernameEntry.Text.Trim(),
                    Email = EmailEntry.Text.Trim(),
                    Password = PasswordEntry.Text,
                    Birthdate = yearOfBirth,
                    CountryId = countryInfoModel.Id,
                    EmailIsValidated = _selectedEmailIsUserEmailOnApp
                };
                Active.IsRunning = true;
                Active.IsVisible = true;

                CEStatus<RegisterApiResponseModel> createAccountRes = await _loginManager.CreateUserAccount(regModel);

                if (createAccountRes.Succeeded)
                {
                    // This flag is true only when the typed email matched, ignoring case, one of
                    // the emails stored on the device.
                    if (!regModel.EmailIsValidated) // standard local registration
                    {
                        await DisplayAlert("Success", "Account successfully created! Check your email to confirm your registration (also check your spam/junk mail folders)", "Ok");
                        Application.Current.MainPage = new LoginPageNew(_loginManager);
                    }
                    else	// validated email, log the user in directly
                    {
                        // Signs in with the same username and password that were just registered.
                        await LoginUser(new LoginInfoModel() {Username = regModel.UserName, Password = regModel.Password});
                    }
                }
                else
                {
                    await HandlerCreateAccountFailure(createAccountRes);
                }
            }
            finally
            {
                _lock.Release();
                Active.IsRunning = false;
                Active.IsVisible = false;
            }
        }

        private async Task LoginUser(LoginInfoModel loginInfoModel)
        {
            // A failed token request and a null main page both end with the same alert and a new
            // login page.
            CEStatus<TokenModel> validationResult = await _loginManager.ValidateUser(loginInfoModel);
            if (validationResult.Succeeded)
            {
                IDataRepository data = await App.AllocateRepositoryAsync();
                App.StoreCachedUserAccessToken(validationResult.Result.access_token);
                // When instruction pages are due, they take over the screen and the main page is
                // not built here.
                if (InstructionPageFactory.NeedToShowInstructionPages())
                {
                    InstructionPageFactory.StartInstructions(data);
                    return;
                }

                Page mainPage = await MainPage.CreateMainPage(data);
                if (mainPage == null)
                {
                    await DisplayAlert("Error", "We've created an account for you, but there was a problem communicating with the server. Please try logging in again later", "Ok");
                    Application.Current.MainPage = new LoginPageNew(_loginManager);
                }
                else Application.Current.MainPage = mainPage;
            }
            else
            {
                await DisplayAlert("Error", "We've created an account for you, but there was a problem communicating with the server. Please try logging in again later", "Ok");
                Application.Current.MainPage = new LoginPageNew(_loginManager);
            }
        }

        private async Task HandlerCreateAccountFailure(CEStatus<RegisterApiResponseModel> createAccountRes)
        {
            string errorMessage = "";
            // A non-null Result carries the server's own error text. A null Result gets a generic
            // communication message.
            if (createAccountRes.Result != null)
            {
                errorMessage = createAccountRes.Result.ErrorMessage;
            }
            else
            {
                errorMessage = "There was a problem communicating with the server. Please try again later.";
            }
            await DisplayAlert("Error", errorMessage, "Ok");
        }

        /// <summary>
        /// The length limits apply after trimming, so "  ab " becomes "ab", which is 2 characters
        /// and fails. char.IsLetterOrDigit accepts letters and digits from any script. An inner
        /// space fails the character check.
        /// </summary>
        private bool ValidateUsername(ref string errorMessage)
        {
            var returnVal = false;
            var username = UsernameEntry.Text?.Trim();
            if (string.IsNullOrWhiteSpace(username))
            {
                errorMessage = "Please enter a username";
            }
            else if (username.Length < 3 || username.Length > 25)
            {
                errorMessage = "Username must be between 3 and 25 characters long.";
            }
            else if (username.ToCharArray().Any(c => !char.IsLetterOrDigit(c) && c != '-' && c != '_' && c != '.')) // must be alpha numberic(include '-', '_', '.' )
            {
                errorMessage = "Please use only letters, numbers, dash (-), underscore (_), and period (.) for your username";
            }
            else returnVal = true;

            return returnVal;
        }
		
        /// <summary>
        /// The order of checks decides which message the user sees. For example, "abc" and "abd"
        /// report the length error, not the mismatch, because length is checked first.
        /// Whitespace-only input counts as empty, but the password itself is never trimmed.
        /// </summary>
        private bool ValidatePassword(ref string errorMessage)
        {
            bool returnVal = false;
            string pswd = PasswordEntry.Text;
            string confirmPswd = ConfPasswordEntry.Text;
            if (string.IsNullOrWhiteSpace(pswd))
            {
                errorMessage = "Please enter a password";
            }
            else if (string.IsNullOrWhiteSpace(confirmPswd))
            {
                errorMessage = "Please re-enter your password to confirm";
            }
            else if (pswd.Length < 6)
            {
                errorMessage = "Password must be at least 6 characters long.";
            }
            else if (pswd != confirmPswd)
            {
                errorMessage = "The passwords do not match";
            }
            else
                returnVal = true;
            return returnVal;
        }

        /// <summary>
        /// The flag is cleared first so that a match from an earlier attempt cannot carry over. The
        /// 49-character limit is checked before anything else. A match with a stored email skips
        /// EmailValidator, so a known address is accepted without the syntax check.
        /// </summary>
        private bool ValidateEmail(ref string errorMessage)
        {
            bool returnVal = false;
            _selectedEmailIsUserEmailOnApp = false;
            string email = EmailEntry.Text?.Trim();
            if (string.IsNullOrWhiteSpace(email))
            {
                errorMessage = "Please enter your email address";
            }
            else if (email.Length > 49)
            {
                errorMessage = "Email address must be no more than 49 characters long";
            }
            else if (_userEmailsOnApp.Any(em => em.ToLower() == email.ToLower()))  // email already known to the app
            {
                _selectedEmailIsUserEmailOnApp = true;
                returnVal = true;
            }
            else if (!EmailValidator.EmailIsValid(email))
            {
                errorMessage = "Invalid email address";
            }
            else returnVal = true;

            return returnVal;
        }

        /// <summary>
        /// TryParse reads "1/1/" + year using the current culture. Day and month are both 1, so the
        /// culture's day/month order makes no difference. Age is only the difference between the
        /// current UTC year and the birth year, with month and day ignored. A difference of 18 to
        /// 20 passes the general rule but fails for the country whose Id is 1, which needs at least
        /// 21. Parsed input is written straight into the caller's yearOfBirth.
        /// </summary>
        private bool ValidateYearOfBirth(CountryInfoModel countryInfoModel, ref DateTime yearOfBirth, ref string errorMessage)
        {
            bool returnVal = false;
            string year = YearEntry.Text?.Trim();
            if (string.IsNullOrWhiteSpace(year))
            {
                errorMessage = "Please enter a year for year of birth";
            }
            else if (!DateTime.TryParse("1/1/" + year, out yearOfBirth))
            {
                errorMessage = "I don't understand that birth year";
            }
            else if ((DateTime.UtcNow.Year - yearOfBirth.Year < 18) || (countryInfoModel.Id == 1 && (DateTime.UtcNow.Year - yearOfBirth.Year < 21)))
            {
                errorMessage = "You're too young to use the app";
            }
            else
                returnVal = true;

            return returnVal;
        }

        /// <summary>
        /// Navigation is skipped while a registration holds the lock. The lock is released right
        /// after the main page is replaced.
        /// </summary>
        private void NavigateToLoginPage(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                Application.Current.MainPage = new LoginPageNew(_loginManager);
                _lock.Release();
            }
        }
    }
}
