/*
 * Shares text, and an image when one can be found, to the Twitter app through an explicit send
 * intent. Tweet copies the image's cached file into the public Downloads folder and exposes it
 * through a FileProvider URI with read access granted to the Twitter package. The intent then goes
 * only to an activity of that package. Failures are reported through the supplied repository, and
 * the copy is deleted about a minute later on a background task.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.Content;
using CalleVo.DataAccessLayer;
using CalleVo.DataAccessLayer.Interfaces;
using Plugin.CurrentActivity;
using FFImageLoading.Helpers;
using FFImageLoading.Drawables;

namespace CalleVo.Droid
{
    public class TwitterSharing : ITwitterSharing
    {
        /// <summary>
        /// The lookup throws when the package is not installed, and the empty catch turns that into
        /// false.
        /// </summary>
        public bool IsTwitterAvailable()
        {
            bool twitterInstalled = false;
            Android.Content.PM.PackageManager pm = CrossCurrentActivity.Current.AppContext.PackageManager;
            try
            {
                pm.GetApplicationInfo("com.twitter.android", 0);
                twitterInstalled = true;
            }
            catch 
            {
            } 
            return twitterInstalled;
        }

        /// <summary>
        /// Returns true only when a matching Twitter activity was found and started. It returns
        /// false when none matched or any step threw. When no cached image is found, the text alone
        /// is sent as text/plain.
        /// </summary>
        public async Task<bool> Tweet(string text, string imagePath, IDataRepository data)
        {
            var context = CrossCurrentActivity.Current.AppContext;
            var shareIntent = new Intent(Intent.ActionSend);
            shareIntent.PutExtra(Intent.ExtraText, text);

            string extImgPath = null;
            bool tweetViaIntent = false;
            try
            {
                extImgPath = CopyFileToExternalStorage(imagePath);
                if (!String.IsNullOrWhiteSpace(extImgPath))
                {                  
                    Android.Net.Uri photoURI = FileProvider.GetUriForFile(context, $"com.dravevo.ciderexpert.fileprovider", new Java.IO.File(extImgPath));
                    // Read access is granted to the Twitter package directly, in addition to the
                    // intent flag set below, so the receiver can open the content URI.
                    context.GrantUriPermission("com.twitter.android", photoURI, ActivityFlags.GrantReadUriPermission);

                    shareIntent.SetFlags(ActivityFlags.GrantReadUriPermission);
                    shareIntent.PutExtra(Intent.ExtraStream, photoURI);
                    shareIntent.SetType("image/jpg");

                }
                else
                {
                    shareIntent.SetType("text/plain");
                }

                // MatchDefaultOnly keeps only activities that accept implicit launches. The first
                // one whose package starts with the Twitter name gets the intent by explicit class
                // name.
                var resInfo = context.PackageManager.QueryIntentActivities(shareIntent, PackageInfoFlags.MatchDefaultOnly);

                foreach (var info in resInfo)
                {
                    if (info.ActivityInfo.PackageName.StartsWith("com.twitter.android"))
                    {
                        shareIntent.SetClassName(info.ActivityInfo.PackageName, info.ActivityInfo.Name);
                        context.StartActivity(shareIntent);
                        tweetViaIntent = true;
                        break;
                    }
                }

            }
            catch (System.Exception ex)
            {
                data.ReportException("SendTweetAndroidFailure", ex);
            }
            finally
            {
                 if (!String.IsNullOrWhiteSpace(extImgPath))
                {
                    // The delay gives the receiving app time to read the file. The task is not
                    // awaited, so Tweet returns without waiting for the deletion.
                    Task.Run(async () =>
                    {
                        await Task.Delay(60000);
                        System.IO.File.Delete(extImgPath);
                    });
                }
            }

            return await Task.FromResult(tweetViaIntent);
        }

        /// <summary>
        /// Returns an empty string when sourceFile is null or empty or no cached file matches.
        /// Otherwise it returns the path of the new copy in Downloads.
        /// </summary>
        private string CopyFileToExternalStorage(string sourceFile, bool overwrite = true)
        {
            var imagePath = "";
            if (sourceFile != null && sourceFile.Length > 0)
            {
                var cachePath = new ContextWrapper(Android.App.Application.Context).CacheDir.AbsolutePath;
                var diskCachePath = Path.Combine(cachePath, "FFSimpleDiskCache");
                // Cache entries are looked up by the MD5 hash of the source path, which is used as
                // a file-name prefix.
                var fileName = new MD5Helper().MD5(sourceFile);
                var imagePathPrefix = Path.Combine(cachePath, "FFSimpleDiskCache", fileName);
                var cacheImage = GetFileName(diskCachePath, imagePathPrefix);

                if (!String.IsNullOrWhiteSpace(cacheImage))
                {
                    // A new GUID in "N" form (32 hex digits, no dashes) gives each share its own
                    // file, so copies still waiting to be deleted are not overwritten.
                    imagePath = ExternalStoragePathToFile("CiderExpertTwitterShareImage" + Guid.NewGuid().ToString("N") + ".jpg");
                    System.IO.File.Copy(cacheImage, imagePath, overwrite);
                }
                
            }
            return imagePath;
        }

        private string ExternalStoragePathToFile(string filename = null)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path;
            }
            return Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path, filename);
        }


        /// <summary>
        /// Returns the first file in directory whose full path starts with path. It returns an
        /// empty string if none match or enumeration throws.
        /// </summary>
        private string GetFileName(string directory, string path)
        {
            string fullPath = "";
            try
           
            {
                foreach (string f in Directory.EnumerateFiles(directory))
                {
                    if (f.StartsWith(path))
                    {
                        fullPath = f;
                        break;
                    }
                }
            }
            catch { }
            return fullPath;
        }
    }
}
