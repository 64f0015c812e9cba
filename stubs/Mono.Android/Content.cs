// Stand-in for Android's application model: contexts, intents, activities, services, the package
// manager reading the app's AndroidManifest.xml, and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public abstract string PackageName { get; }

        public abstract PackageManager PackageManager { get; }

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public virtual Android.Content.Res.Resources.Theme Theme => Resources.NewTheme();

        /// <summary>
        /// Every name but "accessibility" gives null in this stub, whereas Android returns the
        /// matching system service, such as the notification or location manager.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) =>
            name == "accessibility" ? new Android.Views.Accessibility.AccessibilityManager() : null;

        /// <summary>
        /// Records the intent in DeviceState for the host to print instead of launching an
        /// activity, as Android would.
        /// </summary>
        public virtual void StartActivity(Intent intent) => DeviceState.Start(intent);
    }

    public class ContextWrapper : Context
    {
        readonly Context baseContext;

        public ContextWrapper(Context baseContext)
        {
            this.baseContext = baseContext;
        }

        public override string PackageName => baseContext.PackageName;

        public override PackageManager PackageManager => baseContext.PackageManager;
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";

        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent()
        {
        }

        public Intent(string action, Android.Net.Uri data = null)
        {
            Action = action;
            Data = data;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Component { get; set; }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;

        /// <summary>
        /// The flags are dropped and not stored on the intent, unlike Android, whose setFlags keeps
        /// them for the launch.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) => this;

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public override string ToString() =>
            $"{Action}{(Data != null ? " " + Data : "")}{(Component != null ? " " + Component : "")}" +
            string.Concat(extras.Select(e => $" {e.Key}={e.Value}"));
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 0x80
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public Bundle MetaData { get; } = new Bundle();
    }

    /// <summary>Answers from the app's AndroidManifest.xml.</summary>
    public class PackageManager : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly XDocument manifest;

        public PackageManager(XDocument manifest)
        {
            this.manifest = manifest;
        }

        public string PackageName => (string)manifest.Root.Attribute("package");

        XElement ApplicationElement => manifest.Root.Element("application");

        /// <summary>
        /// The package name is ignored, so any name answers from this manifest, whereas Android
        /// throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            var info = new ApplicationInfo();
            if (flags.HasFlag(PackageInfoFlags.MetaData))
            {
                foreach (var metaData in ApplicationElement.Elements("meta-data"))
                {
                    info.MetaData.PutString((string)metaData.Attribute(AndroidNs + "name"), (string)metaData.Attribute(AndroidNs + "value"));
                }
            }
            return info;
        }

        /// <summary>The class name of the activity the launcher starts.</summary>
        public string LauncherActivityName => ApplicationElement.Elements("activity")
            .Where(a => a.Descendants("action").Any(x => (string)x.Attribute(AndroidNs + "name") == Intent.ActionMain))
            .Select(a => (string)a.Attribute(AndroidNs + "name"))
            .FirstOrDefault();

        public Intent GetLaunchIntentForPackage(string packageName) =>
            packageName == PackageName && LauncherActivityName != null
                ? new Intent(Intent.ActionMain) { Component = LauncherActivityName }
                : null;
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { Density = 2f };

        /// <summary>
        /// Any id gives a new bitmap drawable here, and the themed overload ignores its theme;
        /// Android throws Resources.NotFoundException for an id it does not have.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.BitmapDrawable(id);

        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);

        public Theme NewTheme() => new Theme();

        public class Theme : Java.Lang.Object
        {
            /// <summary>
            /// Always succeeds and copies the attribute id into ResourceId as it stands, whereas
            /// Android looks the attribute up in the theme and returns false when it is not set.
            /// </summary>
            public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs)
            {
                outValue.ResourceId = resid;
                return true;
            }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string text) => new Uri(text);

        public override string ToString() => text;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    /// <summary>The app's process-wide context, created by the host from the manifest.</summary>
    public class Application : Context
    {
        readonly PackageManager packageManager;

        Application(PackageManager packageManager)
        {
            this.packageManager = packageManager;
        }

        public static Context Context { get; private set; }

        public override string PackageName => packageManager.PackageName;

        public override PackageManager PackageManager => packageManager;

        public static Application Create(XDocument manifest)
        {
            var application = new Application(new PackageManager(manifest));
            Context = application;
            return application;
        }
    }

    public class Activity : ContextWrapper
    {
        public Activity() : base(Application.Context)
        {
        }

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public void Finish() => IsFinishing = true;

        /// <summary>What Android does to an activity; called by the host.</summary>
        public void Perform(string step, Intent intent = null, Bundle bundle = null)
        {
            switch (step)
            {
                case "create": OnCreate(bundle); break;
                case "start": OnStart(); break;
                case "restart": OnRestart(); break;
                case "resume": OnResume(); break;
                case "pause": OnPause(); break;
                case "stop": OnStop(); break;
                case "destroy": OnDestroy(); break;
                case "newintent": Intent = intent; OnNewIntent(intent); break;
                default: throw new ArgumentException(step);
            }
        }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() : base(Application.Context)
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.NotSticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }

        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        static readonly NotificationManager instance = new NotificationManager();

        public static NotificationManager FromContext(Context context) => instance;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple,
        SingleTop,
        SingleTask
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Android.App.Notification notification = new Android.App.Notification();

            public Builder(Context context, string channelId)
            {
            }

            /// <summary>
            /// Auto-cancel, icons, group, sound, defaults and category are dropped; only title,
            /// text and content intent reach the notification, and Build returns the same object on
            /// every call, unlike Android's builder.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
            public Builder SetContentIntent(Android.App.PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetGroup(string group) => this;
            public Builder SetGroupSummary(bool summary) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetDefaults(int defaults) => this;
            public Builder SetCategory(string category) => this;
            public Android.App.Notification Build() => notification;
        }
    }

    /// <summary>
    /// Notify ignores tag and id, so posting twice with one id adds two entries, whereas Android
    /// replaces the earlier notification.
    /// </summary>
    public class NotificationManagerCompat : Java.Lang.Object
    {
        static readonly NotificationManagerCompat instance = new NotificationManagerCompat();

        public static NotificationManagerCompat From(Context context) => instance;

        /// <summary>Posts the notification.</summary>
        public void Notify(string tag, int id, Android.App.Notification notification) => DeviceState.Post(notification);
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
}
