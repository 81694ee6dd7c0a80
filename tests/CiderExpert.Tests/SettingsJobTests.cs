/*
 * Drives the app through the console platform as a user would. Each test starts a ConsoleApp and
 * logs in, with the user name also used as the password. It then works the pages through Session
 * taps, typing, picker choices and alert answers, reading each screen back as text. Results are
 * checked on the screen and in the state of the service behind ConsoleApp.Service, read through
 * Account or the service's recorded contact requests and issue reports. Jpeg builds just enough of
 * a JPEG for the resizer, so the photo tests need no real images; files a test writes go under
 * app.Folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CalleVo;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace CiderExpert.Tests
{
    // Jobs 7, 8 and 45-54 (JOBS.md): settings, account editing and the support pages, run as a user runs them on the
    // console platform against the service stand-in. Each test has its own user (and service state).
    public class SettingsJobTests
    {
        /// <summary>
        /// Returns the app open on the settings page; the caller owns it and disposes it with
        /// using. Waiting for the SETTINGS title makes sure the page is shown before the caller's
        /// first tap.
        /// </summary>
        static ConsoleApp OnSettings(string user)
        {
            var app = new ConsoleApp();
            app.LogIn(user, user);
            app.Session.Tap("Settings");
            app.Session.Wait("SETTINGS");
            return app;
        }

        // The account as the service has it now
        static TokenVerificationInfoModel Account(string user)
        {
            // Asks the service directly for the current user, with the user name as the token, and
            // blocks on the answer; the JSON body is in info.Result.
            var info = ((ICEHttpClient)ConsoleApp.Service.Value.Service).GetAsync(NetworkConstants.urlCurrentUserInfo, user).Result;
            return JsonConvert.DeserializeObject<TokenVerificationInfoModel>(info.Result);
        }

        [Fact]
        public void Job7_Instructions_WalkThePagesToTheMainPage()
        {
            using (var app = new ConsoleApp())
            {
                app.LogIn("onboarder", "onboarder");
                // Instructions are started on the main thread, as pages are, once a repository has
                // been allocated for them.
                Device.BeginInvokeOnMainThread(async () => InstructionPageFactory.StartInstructions(await App.AllocateRepositoryAsync()));
                Assert.Contains("Instructions (InstructionPage)", app.Session.Wait("Instructions"));
                // Three taps on Next cross pages 1 to 3; the button then reads Done, and a fourth
                // tap leaves for the home page.
                for (int page = 1; page < 4; page++)
                    app.Session.Tap("ButtonNext");
                Assert.Contains("ButtonNext: Done", app.Session.Show());
                app.Session.Tap("ButtonNext");
                app.Session.Wait("(CiderHomePage)");
                // Finishing records the latest instruction version in local settings; Job52 shows
                // the debug page's reset removing it again.
                Assert.Equal(InstructionPageFactory.GetLatestVersion().ToString(), App.LocalSettings.LookupSetting("InstructionVersion"));
            }
        }

        [Fact]
        public void Job8_LogOut_ForgetsTheTokenAcrossARestart()
        {
            using (var app = OnSettings("leaver"))
            {
                // A user who is not admin gets no debug-log entry.
                Assert.DoesNotContain("View Debug Logs", app.Session.Show());
                app.Session.Tap("Log Out");
                app.Session.Wait("(LoginPageNew)");
                // Restart reopens the app from its saved state, so landing on login again shows
                // the token was not kept.
                app.Restart();
                Assert.Contains("(LoginPageNew)", app.Session.Wait("(LoginPageNew)"));
            }
        }

        [Fact]
        public void Job45_Settings_ShowTheAccountAndTheAdminsDebugLogs()
        {
            using (var app = OnSettings("admin"))
            {
                var screen = app.Session.Show();
                Assert.Contains("label: admin", screen);
                // A fresh account shows ratings to nobody and starts on Cider Home.
                Assert.Contains("Who can see your ratings Nobody", screen);
                Assert.Contains("Start on page Cider Home", screen);
                Assert.Contains("tap: View Debug Logs", screen);
            }
        }

        [Fact]
        public void Job46_EditProfile_SavesTheDetails_AndAChangedNameLogsInAgain()
        {
            using (var app = OnSettings("renamer"))
            {
                app.Session.Tap("Edit Profile");
                app.Session.Pick("DrunkListPicker", "Everybody");
                app.Session.Pick("StatePicker", "Oregon");
                app.Session.Pick("StartPagePicker", "Activity");
                app.Session.Type("NameEntry", "re namer");
                // Each refused name raises an alert that must be answered with Ok before the next
                // save: first a name with whitespace, then one another account already holds.
                Assert.Contains("Username cannot contain any whitespace", app.Session.Tap("SaveBtn"));
                app.Session.Answer("Ok");
                app.Session.Type("NameEntry", "Alex");
                Assert.Contains("Username already exist", app.Session.Tap("SaveBtn"));
                app.Session.Answer("Ok");
                app.Session.Type("NameEntry", "renamed");
                // A changed user name forces a new login; the details picked above are saved with
                // it, as the checks after the login show.
                Assert.Contains("you have to login again", app.Session.Tap("SaveBtn"));
                app.Session.Answer("Ok");
                app.Session.Wait("(LoginPageNew)");
                app.Session.Type("UsernameEntry", "renamed");
                app.Session.Type("PasswordEntry", "renamed");
                app.Session.Tap("Login");
                app.Session.Wait("(RecentActivityMainPage)");
                // The app now opens on the Activity page chosen above, so the test switches to tab
                // 1 to reach Settings.
                app.Session.Tab(1);
                app.Session.Tap("Settings");
                var settings = app.Session.Wait("SETTINGS");
                Assert.Contains("label: renamed", settings);
                Assert.Contains("Who can see your ratings Everybody", settings);
                Assert.Contains("Start on page Activity", settings);
                // The picker's Oregon is stored as its two-letter code.
                Assert.Equal("OR", Account("renamed").PublicProfile.State);

                app.Session.Tap("Edit Profile");
                app.Session.Type("CityEntry", "Bend");
                // A save that keeps the name only reports the details, and the state set earlier
                // survives the change of city.
                Assert.Contains("Username and details saved", app.Session.Tap("SaveBtn"));
                app.Session.Answer("Ok");
                Assert.Equal("OR", Account("renamed").PublicProfile.State);
                Assert.Equal("Bend", Account("renamed").PublicProfile.City);
            }
        }

        [Fact]
        public void Job47_ProfilePicture_DefaultAvatar_ThenATakenPhoto_NotAFileThatIsNone()
        {
            using (var app = OnSettings("pictureuser"))
            {
                var screen = app.Session.Tap("EDIT");
                // Saving before any picture is chosen is refused with a prompt.
                Assert.Contains("Choose A Profile Picture", app.Session.Tap("Set As Profile Photo"));
                app.Session.Answer("Ok");
                // The avatar paths appear on the EDIT screen as taps. The regex takes the full
                // path of pear.png, which is both what is tapped and what the profile must then
                // store.
                string pear = Regex.Match(screen, @"tap: (\S+/pear\.png)").Groups[1].Value;
                app.Session.Tap(pear);
                Assert.Contains("successful", app.Session.Tap("Set As Profile Photo"));
                app.Session.Answer("Ok");
                Assert.Equal(pear, Account("pictureuser").PublicProfile.ProfilePic);

                string notAPhoto = Path.Combine(app.Folder, "notes.txt");
                File.WriteAllText(notAPhoto, "not a photo");
                app.Session.Tap("EDIT");
                app.Session.Tap("PickPhoto");
                // The picker is answered with a file path, and a file that is not a JPEG or PNG is
                // refused with an alert.
                Assert.Contains("Please choose a JPEG or PNG photo", app.Session.Answer(notAPhoto));
                app.Session.Answer("Ok");
                string photo = Path.Combine(app.Folder, "me.jpg");
                // A 640 by 480 header is enough for the taken photo to be accepted and uploaded.
                File.WriteAllBytes(photo, Jpeg(640, 480));
                app.Session.Tap("TakePhoto");
                app.Session.Answer(photo);
                // The upload runs in the background, so the wait allows up to 20 seconds.
                app.Session.Wait("Your photo was uploaded", TimeSpan.FromSeconds(20));
                // Once uploaded, no picture is left marked as in progress; Job54 shows that such a
                // mark leads to a confirmation after a restart.
                Assert.Null(App.GetInProgressPicture());
                Assert.EndsWith("-25.jpg?icon", Account("pictureuser").PublicProfile.ProfilePic);
            }
        }

        [Fact]
        public void Job48_Help_ListsTheFaq_AndShowsAnEntry()
        {
            using (var app = OnSettings("helpseeker"))
            {
                app.Session.Tap("Help");
                var list = app.Session.Wait("HELP");
                // The FAQ holds three entries, and tapping one opens a web view on its privacy
                // address.
                Assert.Contains("list: 3 items", list);
                Assert.Matches(@"web: \S+/faq/android/privacy", app.Session.Tap("Who can see my ratings?"));
            }
        }

        [Fact]
        public void Job49_About_OpensTheWebSite()
        {
            using (var app = OnSettings("reader"))
            {
                var about = app.Session.Tap("About App");
                Assert.Contains("Cider Expert is a project of", about);
                Assert.Contains("VersionLabel: Cider Expert for Android version 1.0.0", about);
                app.Session.Tap("WebLink");
                // On the console platform, opening the web link shows up as a printed line.
                Assert.Contains(app.Session.Printed, line => line.Contains("https://www.app-site.example/"));
            }
        }

        [Fact]
        public void Job50_Contact_RefusesAnEmptyMessage_AndSendsAWrittenOne()
        {
            using (var app = OnSettings("writer"))
            {
                app.Session.Tap("Contact Us");
                // An empty comment is refused before anything is sent.
                Assert.Contains("Please include a non-empty message", app.Session.Tap("SubmitButton"));
                app.Session.Type("CommentEntry", "Please add Normandy cidres");
                Assert.Contains("it has been sent", app.Session.Tap("SubmitButton"));
                app.Session.Answer("Ok");
                // The service records each contact request with its user name and text.
                Assert.Contains(ConsoleApp.Service.Value.Service.ContactRequests, c => c.Username == "writer" && c.Message == "Please add Normandy cidres");
            }
        }

        [Fact]
        public void Job51_ReportIssue_FromTheCiderPage()
        {
            using (var app = new ConsoleApp())
            {
                app.LogIn("reporter", "reporter");
                // Tab 5 holds the search bar, and the result is tapped by its full list text.
                app.Session.Tab(5);
                app.Session.Type("SearchBar", "Cyser");
                app.Session.Tap("Cyser | by Eaglemount Wine & Cider");
                app.Session.Wait("(CiderPage)");
                Assert.Contains("Report issue about Cyser", app.Session.Tap("Report Issue"));
                app.Session.Type("SubmitText", "Cyser is a mead, not a cider");
                Assert.Contains("We appreciate you letting us know", app.Session.Tap("SubmitBtn"));
                app.Session.Answer("Ok");
                // The searched cider has object id 5 in the service, and the report must carry
                // that id and the typed comment.
                Assert.Contains(ConsoleApp.Service.Value.Service.IssueReports, r => r.ObjectId == 5 && r.Comment == "Cyser is a mead, not a cider");
            }
        }

        [Fact]
        public void Job52_DebugLogs_EmailClearResetAndTheTestCider()
        {
            using (var app = OnSettings("admin"))
            {
                // Sets an instruction version so the reset below can be seen removing it.
                App.LocalSettings.AddSetting("InstructionVersion", "3");
                Assert.Contains("User admin", app.Session.Tap("View Debug Logs"));
                app.Session.Tap("Email log");
                // The log is mailed as printed text that carries the log title and the user.
                Assert.Contains(app.Session.Printed, line => line.Contains("Cider Expert General log") && line.Contains("User admin"));
                // After clearing, the log view shows its empty label.
                Assert.Contains("label: <empty>", app.Session.Tap("Clear log"));
                app.Session.Tap("Reset Instruction Progress");
                Assert.Null(App.LocalSettings.LookupSetting("InstructionVersion"));
                app.Session.Tap("See Redirected Cider");
                // The redirected test cider opens its target's page, whose name differs from the
                // entry tapped.
                Assert.Contains("CiderName: Farmstead Cider", app.Session.Wait("(CiderPage)"));
            }
        }

        [Fact]
        public void Job53_NoProfile_ShowsTheOldVersionPage()
        {
            using (var app = new ConsoleApp())
            {
                // Credentials are typed by hand here, because this login ends on the
                // obsolete-version page rather than the main pages.
                app.Session.Type("UsernameEntry", "noprofile");
                app.Session.Type("PasswordEntry", "noprofile");
                app.Session.Tap("Login");
                // A user without a profile cannot load the activity list, and the app falls back
                // to the obsolete-version page with that message.
                Assert.Contains("Unable to retrieve activity list from server", app.Session.Wait("(ObsoleteVersionMessagePage)"));
            }
        }

        [Fact]
        public void Job54_PhotoTakenBeforeARestart_IsConfirmedAndUploaded()
        {
            using (var app = new ConsoleApp())
            {
                app.LogIn("photographer", "photographer");
                // the camera wrote the photo, then the app stopped before the upload
                Directory.CreateDirectory(Path.Combine(app.Folder, "pictures"));
                // The photo goes under pictures in the app folder, matching the relative path
                // recorded next.
                File.WriteAllBytes(Path.Combine(app.Folder, "pictures", "user1.jpg"), Jpeg(1600, 1200));
                // The in-progress mark is set on the main thread with that relative path and the
                // kind "user".
                Device.BeginInvokeOnMainThread(() => App.SetInProgressPicture("pictures/user1.jpg", "user"));
                app.Session.Show();
                app.Restart();
                // After the restart the app finds the mark and asks before uploading.
                Assert.Contains("Upload this photo as your profile picture?", app.Session.Wait("(PhotoConfirmPage)"));
                app.Session.Tap("Upload");
                app.Session.Wait("(CiderHomePage)", TimeSpan.FromSeconds(20));
                Assert.Null(App.GetInProgressPicture());
                // The upload clears the mark and gives the profile a picture address ending in
                // ?icon.
                Assert.EndsWith("?icon", Account("photographer").PublicProfile.ProfilePic);
            }
        }

        // A JPEG's header up to its frame size (what the resizer reads)
        static byte[] Jpeg(int width, int height)
        {
            // Height comes first, then width, each written as its high byte and then its low byte;
            // for example, 1600 gives 6 and 64.
            return new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 0, 0, 0xFF, 0xC0, 0, 11, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 1, 1, 0x11, 0, 0, 0, 0xFF, 0xD9 };
        }

        [Fact]
        public void ImageResizer_FitsTheSizeWithinTheMaximum_AndRefusesOtherData()
        {
            var resizer = new CalleVo.Infrastructure.ImageResizer();
            // A 1600 by 1200 image against a maximum of 1200 scales by 0.75 to 1200 by 900,
            // keeping the aspect ratio.
            Assert.NotNull(resizer.ResizeImage(Jpeg(1600, 1200), 1200, out float width, out float height));
            Assert.Equal((1200f, 900f), (width, height));
            // A picture already within the maximum keeps its size.
            Assert.NotNull(resizer.ResizeImage(Jpeg(800, 600), 1200, out width, out height));
            Assert.Equal((800f, 600f), (width, height));
            // Data without a JPEG header yields null rather than an image.
            Assert.Null(resizer.ResizeImage(System.Text.Encoding.UTF8.GetBytes("not a photo, not at all"), 1200, out width, out height));
        }
    }
}
