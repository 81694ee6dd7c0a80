/*
 * Runs one review-sharing path three times in the same session and counts the StartActivity lines
 * the app prints when it hands a share to another app. The first review runs with the Twitter app
 * listed as installed and the picture already cached. The second runs with the Download folder
 * made unwritable, and the third with no packages listed. Printed keeps every line, so a single
 * StartActivity line after each later review shows that neither of them shared.
 */
using System;
using System.IO;
using System.Linq;
using FFImageLoading.Helpers;
using Xunit;

namespace CiderExpert.Tests
{
    // Job 19 (JOBS.md): share a review to Twitter, on the stand-in device with and without the Twitter app.
    public class TwitterJobTests
    {
        /// <summary>
        /// The environment variable that lists the Android packages the device reports; its value
        /// decides whether the Twitter app counts as installed.
        /// </summary>
        const string TwitterPackages = "CIDEREXPERT_ANDROID_PACKAGES";

        [Fact]
        public void Job19_ReviewWithTwitterOn_SharesTextAndCachedImage_OnlyWhenTwitterIsInstalled()
        {
            using (var app = new ConsoleApp())
            {
                // Gold's picture, as FFImageLoading would have cached it on the device
                var diskCache = Path.Combine(app.Folder, "android", "cache", "FFSimpleDiskCache");
                Directory.CreateDirectory(diskCache);
                // The file is named from the MD5 of the image URL plus .jpg, which is the name
                // under which the share looks for the cached picture.
                File.WriteAllText(Path.Combine(diskCache, new MD5Helper().MD5("https://images.ciderexpert.example/cider/6.jpg") + ".jpg"), "jpeg");
                Environment.SetEnvironmentVariable(TwitterPackages, "com.twitter.android");
                try
                {
                    app.LogIn("tweeter", "tweeter");
                    app.Session.Tab(5);
                    app.Session.Type("SearchBar", "Gold");
                    // If Gold is still unrated, tapping an empty star rates it first, before the
                    // review label is used.
                    if (app.Session.Tap("Gold").Contains("You haven't rated this Cider"))
                        app.Session.Tap("ratingstarempty.png");
                    app.Session.Tap("AddOrEditReviewLabel");
                    app.Session.Toggle("TwitterSwitch");
                    app.Session.Type("Review", "Crisp and golden");
                    app.Session.Tap("SubmitLabel");
                    app.Session.Wait("Success!");
                    app.Session.Answer("Ok");
                    // Single also asserts that exactly one share was started. Its line must name
                    // the Twitter component, the review text with the cider and its maker's
                    // handle, a jpg type and a content URI for the picture.
                    var shared = app.Session.Printed.Single(line => line.StartsWith("StartActivity:"));
                    Assert.Contains("cmp=com.twitter.android/", shared);
                    Assert.Contains("TEXT=\"I reviewed #cider Gold by Schilling Cider ", shared);
                    Assert.Contains("@SchillingCider", shared);
                    Assert.Contains("typ=image/jpg", shared);
                    Assert.Contains("STREAM=\"content://", shared);

                    // Downloads not writable (a file stands where the folder goes): the review is sent, nothing is shared
                    var downloads = Path.Combine(app.Folder, "android", "Download");
                    // With a file standing at the folder's path, any write into Download fails.
                    Directory.Delete(downloads, true);
                    File.WriteAllText(downloads, "");
                    app.Session.Tap("AddOrEditReviewLabel");
                    app.Session.Type("Review", "Crisp and golden, still");
                    app.Session.Tap("SubmitLabel");
                    app.Session.Wait("Success!");
                    app.Session.Answer("Ok");
                    Assert.Single(app.Session.Printed, line => line.StartsWith("StartActivity:"));

                    // Without the Twitter app the switch stays hidden and the review is sent unshared
                    Environment.SetEnvironmentVariable(TwitterPackages, "");
                    // With the variable empty, the review form no longer offers the switch.
                    Assert.DoesNotContain("TwitterSwitch", app.Session.Tap("AddOrEditReviewLabel"));
                    app.Session.Type("Review", "Crisp and golden, again");
                    app.Session.Tap("SubmitLabel");
                    app.Session.Wait("Success!");
                    app.Session.Answer("Ok");
                    Assert.Single(app.Session.Printed, line => line.StartsWith("StartActivity:"));
                }
                finally
                {
                    // Cleared even if an assert fails, so later tests do not see the Twitter app
                    // as installed.
                    Environment.SetEnvironmentVariable(TwitterPackages, null);
                }
            }
        }
    }
}
