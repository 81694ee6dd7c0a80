// Stand-in for Android's Android.Content.PM (Mono.Android), written from this project's calls in CalleVo.Droid's
// TwitterSharing: Context.PackageManager.GetApplicationInfo(name, 0), QueryIntentActivities(intent,
// PackageInfoFlags.MatchDefaultOnly) and each ResolveInfo's ActivityInfo.PackageName / Name.
// The installed packages are those named in the setting CIDEREXPERT_ANDROID_PACKAGES (a comma list).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000
    }

    public class PackageManager
    {
        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }

        private static IEnumerable<string> InstalledPackages =>
            (System.Environment.GetEnvironmentVariable("CIDEREXPERT_ANDROID_PACKAGES") ?? "")
                .Split(',').Select(p => p.Trim()).Where(p => p.Length > 0);

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            if (!InstalledPackages.Contains(packageName))
            {
                throw new NameNotFoundException(packageName);
            }
            return new ApplicationInfo();
        }

        // Every installed package has one activity that takes what the intent sends.
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            // Ignores the intent and the flags and lists every package, unlike Android, which
            // matches the intent's filters.
            return InstalledPackages
                .Select(p => new ResolveInfo { ActivityInfo = new ActivityInfo { PackageName = p, Name = p + ".SendActivity" } })
                .ToList();
        }
    }

    public class ApplicationInfo
    {
    }

    public class ResolveInfo
    {
        public ActivityInfo ActivityInfo { get; internal set; }
    }

    public class ActivityInfo
    {
        public string PackageName { get; internal set; }
        public string Name { get; internal set; }
    }
}
