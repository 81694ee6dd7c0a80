// Stand-in for Android's Android.Content, Android.App and Android.Net (Mono.Android), written from this project's
// calls in CalleVo.Droid's TwitterSharing: Application.Context, Context.PackageManager / GrantUriPermission / StartActivity,
// ContextWrapper(Context).CacheDir, Intent (ActionSend, ExtraText, ExtraStream, PutExtra, SetFlags, SetType,
// SetClassName), ActivityFlags.GrantReadUriPermission, Android.Net.Uri.
// A plain device: its folders lie under CIDEREXPERT_DATA, and the activities it starts are printed as a line.
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content.PM;

namespace Android.Content
{
    public class Context
    {
        public virtual PackageManager PackageManager => new PackageManager();

        /// <summary>
        /// Unlike Android's private app cache, this is a folder under the data folder that is
        /// created on each read.
        /// </summary>
        public virtual Java.IO.File CacheDir => Android.OS.PlainDevice.Folder("cache");

        /// <summary>
        /// An empty body: Android grants the named package access to the URI, but this stub grants
        /// nothing.
        /// </summary>
        public virtual void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }

        // Starts the activity named by the intent: here, prints the intent.
        public virtual void StartActivity(Intent intent)
        {
            Android.OS.PlainDevice.Print("StartActivity: " + intent);
        }
    }

    public class ContextWrapper : Context
    {
        private readonly Context _baseContext;

        public ContextWrapper(Context baseContext)
        {
            _baseContext = baseContext;
        }

        public override PackageManager PackageManager => _baseContext.PackageManager;

        public override Java.IO.File CacheDir => _baseContext.CacheDir;

        public override void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags)
        {
            _baseContext.GrantUriPermission(toPackage, uri, modeFlags);
        }

        public override void StartActivity(Intent intent)
        {
            _baseContext.StartActivity(intent);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1
    }

    public class Intent
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        private string Action { get; }
        private string Type { get; set; }
        private ActivityFlags Flags { get; set; }
        private string Package { get; set; }
        private string ClassName { get; set; }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Android.Net.Uri value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetClassName(string packageName, string className)
        {
            Package = packageName;
            ClassName = className;
            return this;
        }

        public override string ToString()
        {
            var text = new StringBuilder("Intent { act=" + Action);
            if (Type != null)
            {
                text.Append(" typ=" + Type);
            }
            if (Flags != 0)
            {
                text.Append(" flg=0x" + ((int)Flags).ToString("x"));
            }
            if (Package != null)
            {
                text.Append(" cmp=" + Package + "/" + ClassName);
            }
            foreach (var extra in _extras)
            {
                text.Append(" " + extra.Key + "=\"" + extra.Value + "\"");
            }
            return text.Append(" }").ToString();
        }
    }
}

namespace Android.App
{
    public class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _uriString;

        internal Uri(string uriString)
        {
            _uriString = uriString;
        }

        public override string ToString() => _uriString;
    }
}
