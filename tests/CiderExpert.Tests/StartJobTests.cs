/*
 * Drives the app's start-up and account flows through ConsoleApp, whose Session taps, types, picks
 * and waits on page elements by their name or visible text and returns the resulting screen as
 * text for the asserts to search. Each test builds its own ConsoleApp inside a using block, so it
 * is disposed at the end of the test. Tests that change process-wide settings reset them before
 * leaving, so later tests start clean; these settings are the static service's Unreachable
 * predicate and the CIDEREXPERT_PLATFORM environment variable.
 */
using System.Threading.Tasks;
using CalleVo;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Pages.Account;
using Xunit;

namespace CiderExpert.Tests
{
    // Jobs 1-6 and 9 (JOBS.md), run as a user runs them: the console platform's actions on the app's own pages,
    // through the data layer and the service stand-in.
    public class StartJobTests
    {
        /// <summary>
        /// Logging in once and then restarting must reuse the cached token: the restarted app skips
        /// the login page, and tab 4 shows the cached user's name.
        /// </summary>
        [Fact]
        public void Job1_RestartWithCachedToken_GoesStraightToMainPage()
        {
            using (var app = new ConsoleApp())
            {
                app.LogIn("cachetest", "cachetest");
                app.Restart();
                // Show reads the current screen without waiting, so the login page must already be
                // absent right after the restart; Wait then holds until the home page appears.
                Assert.DoesNotContain("(LoginPageNew)", app.Session.Show());
                app.Session.Wait("(CiderHomePage)");
                Assert.Contains("cachetest", app.Session.Tab(4));
            }
        }

        // The token is good but the start fails after it (the metadata does not come): the page offers Try again.
        [Fact]
        public void Job1_RestartWithCachedToken_AFailedStart_OffersTryAgain()
        {
            using (var app = new ConsoleApp())
            {
                app.LogIn("cachetest", "cachetest");
                // Unreachable is a predicate on request URLs. It is set after LogIn so the login
                // itself succeeds, and it fails only the metadata requests made during the
                // restart.
                ConsoleApp.Service.Value.Unreachable = url => url.Contains("/metadata");
                app.Restart();
                // The screen that offers Try again must no longer show the busy indicator, which
                // means the failed start has finished rather than still running.
                Assert.DoesNotContain("busy: running", app.Session.Wait("Try again"));
                // Clearing the predicate before the tap lets the retry reach the metadata and land
                // on the home page. It also keeps the static service from failing later tests.
                ConsoleApp.Service.Value.Unreachable = null;
                app.Session.Tap("Try again");
                app.Session.Wait("(CiderHomePage)");
            }
        }

        [Fact]
        public void Job2_WrongPasswordShowsThePagesError_ThenTheRightOneLogsIn()
        {
            using (var app = new ConsoleApp())
            {
                app.Session.Type("UsernameEntry", "dana");
                app.Session.Type("PasswordEntry", "wrong");
                // The wrong password keeps the login page and shows its error. The username stays
                // filled in, so only the password is retyped.
                Assert.Contains("The username/password you entered isn't valid", app.Session.Tap("Login"));
                app.Session.Type("PasswordEntry", "dana");
                app.Session.Tap("Login");
                Assert.Contains("(CiderHomePage)", app.Session.Wait("(CiderHomePage)"));
            }
        }

        [Fact]
        public void Job3_FacebookLogin_FollowsTheSignInRedirectToTheMainPage()
        {
            using (var app = new ConsoleApp())
            {
                // Tapping the Facebook logo starts the sign-in, and its redirect ends logged in as
                // facebookuser, whose name tab 4 then shows.
                app.Session.Tap("FacebookLogoBlue.png");
                app.Session.Wait("(CiderHomePage)");
                Assert.Contains("facebookuser", app.Session.Tab(4));
            }
        }

        // The login page's link shows on iOS only: the console platform plays the device CIDEREXPERT_PLATFORM names.
        [Fact]
        public void Job4_NoFacebookInfo_OnIOS_LeadsToSetPasswordAndBackToLogin()
        {
            // Set before the ConsoleApp is created so the app starts as an iOS device; the finally
            // clears it so later tests run without it.
            System.Environment.SetEnvironmentVariable("CIDEREXPERT_PLATFORM", "iOS");
            try
            {
                using (var app = new ConsoleApp())
                {
                    // Each tap returns the screen it leads to, and the page name in parentheses
                    // confirms each step: the instructions, then password setup, then Cancel back
                    // to login.
                    Assert.Contains("(NoFacebookLoginInfoPage)", app.Session.Tap("Tap here for instructions"));
                    Assert.Contains("(RecoverPasswordContentPage)", app.Session.Tap("Set Password"));
                    Assert.Contains("(LoginPageNew)", app.Session.Tap("Cancel"));
                }
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("CIDEREXPERT_PLATFORM", null);
            }
        }

        [Fact]
        public void Job5_CreateAccount_RefusesAnInvalidEmail()
        {
            using (var app = new ConsoleApp())
            {
                // Every field except the email is valid, so the first Create Account fails only on
                // the email.
                app.Session.Tap("Tap here to create account with your email");
                app.Session.Type("UsernameEntry", "creator");
                app.Session.Type("EmailEntry", "creator-at-example");
                app.Session.Type("PasswordEntry", "creator");
                app.Session.Type("ConfPasswordEntry", "creator");
                app.Session.Type("YearEntry", "1990");
                app.Session.Pick("CountryPicker", "France");
                Assert.Contains("Invalid email address", app.Session.Tap("Create Account"));
                // Answer dismisses the alert by its button text; fixing the email alone then lets
                // the account be created.
                app.Session.Answer("Ok");
                app.Session.Type("EmailEntry", "creator@example.com");
                Assert.Contains("Account successfully created", app.Session.Tap("Create Account"));
                Assert.Contains("(LoginPageNew)", app.Session.Answer("Ok"));
            }
        }

        [Fact]
        public async Task Job6_RecoverPassword_OnlyForAKnownAddress()
        {
            using (var app = new ConsoleApp())
            {
                // The account is created straight through App.LoginMgr rather than the pages, so a
                // known address exists before the recovery page opens.
                await App.LoginMgr.CreateUserAccount(new RegisterApiModel { UserName = "forgetful", Password = "forgetful", Email = "forgetful@example.com", CountryId = 1 });
                app.Session.Tap("Tap here to recover forgotten password");
                app.Session.Type("EmailEntry", "nobody@example.com");
                Assert.Contains("There is no Cider Expert account associated with that email address", app.Session.Tap("Send"));
                app.Session.Answer("Ok");
                app.Session.Type("EmailEntry", "forgetful@example.com");
                Assert.Contains("An email has been sent", app.Session.Tap("Send"));
                Assert.Contains("(LoginPageNew)", app.Session.Answer("Ok"));
            }
        }

        [Fact]
        public void Job9_MainPage_HasFiveTabs_LeaderboardBuiltOnFirstSelection()
        {
            using (var app = new ConsoleApp())
            {
                // LogIn returns the home screen, whose tab line must list the five tabs in this
                // order, with a star after tab 1's icon; tab 4's label may carry more text, hence
                // the .* in the pattern.
                Assert.Matches(@"tabs: 1 NAVApple\* \| 2 NAVAct \| 3 NAVArrow \| 4 NAVPerson.* \| 5 NAVMagnify\n", app.LogIn("tabby", "tabby"));
                Assert.Contains("(RecentActivityMainPage)", app.Session.Tab(2));
                // Selecting tab 3 for the first time must bring up the leaderboard page.
                Assert.Contains("(LeaderPage)", app.Session.Tab(3));
                Assert.Contains("tabby", app.Session.Tab(4));
                Assert.Contains("(SearchPage)", app.Session.Tab(5));
            }
        }
    }
}
