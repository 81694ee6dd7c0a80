// Stand-in for Android's Android.OS.Environment, Java.IO.File, Android.Runtime.ResourceIdManager (Mono.Android) and
// AndroidX's FileProvider, written from this project's calls:
// Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads).Path, new Java.IO.File(path).Path /
// .AbsolutePath, FileProvider.GetUriForFile(context, authority, file) (CalleVo.Droid's TwitterSharing) and
// ResourceIdManager.UpdateIdValues() (CalleVo.Droid's Resource designer).
// The device's folders lie under the app's data folder, CIDEREXPERT_DATA.
using System;
using System.IO;

namespace Android.OS
{
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        /// <summary>
        /// Creates the folder, unlike Android, where it may not exist yet.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => PlainDevice.Folder(type);
    }

    // The plain device behind the stand-in: its folders and its output.
    internal static class PlainDevice
    {
        private static string DataFolder =>
            System.Environment.GetEnvironmentVariable("CIDEREXPERT_DATA") is string data && data.Length > 0
                ? data
                : Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "CiderExpert");

        internal static Java.IO.File Folder(string name)
        {
            var path = Path.Combine(DataFolder, "android", name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        // Prints through the console platform when one runs, else on the console.
        internal static void Print(string line)
        {
            var host = Xamarin.Forms.Internals.PlatformHost.Current;
            if (host != null)
            {
                host.Print(line);
            }
            else
            {
                Console.WriteLine(line);
            }
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }
}

namespace AndroidX.Core.Content
{
    // Stand-in for AndroidX's FileProvider: a content: URI under the provider's authority naming the file.
    public class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            // Ignores the provider's configured paths, which AndroidX enforces by throwing.
            return new Android.Net.Uri("content://" + authority + "/" + System.IO.Path.GetFileName(file.AbsolutePath));
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // The designer's ids are fixed here: nothing to update.
        public static void UpdateIdValues()
        {
        }
    }
}
