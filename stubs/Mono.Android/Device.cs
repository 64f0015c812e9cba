// Stand-in for the phone itself: the one device state (location, heading, the user's answers to
// permission prompts, the screen reader), which starts from the settings in the environment (facing
// north) and changes with the host's touch lines, and what the app shows outside its own window
// (notifications, started activities). The host prints these.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Android.Runtime
{
    public static class DeviceState
    {
        static readonly object gate = new object();
        static (double Latitude, double Longitude)? location = ParseLocation(Environment.GetEnvironmentVariable("LANNOVAN_DEVICE_LOCATION"));
        static double heading;

        /// <summary>The answer the user gives to every location prompt: always, when-in-use or denied.</summary>
        public static string LocationPermissionAnswer { get; set; } =
            (Environment.GetEnvironmentVariable("LANNOVAN_LOCATION_PERMISSION") ?? "always").Trim().ToLowerInvariant();

        // The grants outlive the app's process, as Android keeps them; they live in the user's home.
        static readonly string grantsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android", "location-permission");
        static string grants = System.IO.File.Exists(grantsPath) ? System.IO.File.ReadAllText(grantsPath).Trim() : "";

        public static bool LocationWhenInUseGranted
        {
            get => grants == "when-in-use" || grants == "always";
            set => Grant(value ? (LocationAlwaysGranted ? "always" : "when-in-use") : "");
        }

        public static bool LocationAlwaysGranted
        {
            get => grants == "always";
            set => Grant(value ? "always" : (LocationWhenInUseGranted ? "when-in-use" : ""));
        }

        static void Grant(string value)
        {
            grants = value;
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(grantsPath));
            System.IO.File.WriteAllText(grantsPath, value);
        }

        public static bool ScreenReaderOn { get; set; } =
            string.Equals(Environment.GetEnvironmentVariable("LANNOVAN_SCREEN_READER"), "on", StringComparison.OrdinalIgnoreCase);

        /// <summary>Base of Google's maps web API, which the device geocoder asks.</summary>
        public static string GoogleApiUrl =>
            Environment.GetEnvironmentVariable("LANNOVAN_GOOGLE_API_URL") ?? "https://maps.googleapis.com/maps/";

        public static event Action LocationChanged;

        public static event Action HeadingChanged;

        public static (double Latitude, double Longitude)? Location
        {
            get { lock (gate) return location; }
            set
            {
                lock (gate) location = value;
                LocationChanged?.Invoke();
            }
        }

        public static double Heading
        {
            get { lock (gate) return heading; }
            set
            {
                lock (gate) heading = value;
                HeadingChanged?.Invoke();
            }
        }

        public static List<Android.App.Notification> Notifications { get; } = new List<Android.App.Notification>();

        public static List<Android.Content.Intent> StartedActivities { get; } = new List<Android.Content.Intent>();

        /// <summary>Answers a location prompt as the user would; returns whether it was granted.</summary>
        public static bool AnswerLocationPrompt(bool always)
        {
            switch (LocationPermissionAnswer)
            {
                case "always":
                    LocationWhenInUseGranted = true;
                    LocationAlwaysGranted |= always;
                    return true;
                case "when-in-use":
                    LocationWhenInUseGranted = true;
                    return !always;
                default:
                    return false;
            }
        }

        internal static void Post(Android.App.Notification notification)
        {
            lock (gate) Notifications.Add(notification);
        }

        internal static void Start(Android.Content.Intent intent)
        {
            lock (gate) StartedActivities.Add(intent);
        }

        public static (double Latitude, double Longitude)? ParseLocation(string text)
        {
            var parts = text?.Split(',');
            if (parts == null || parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                return null;
            }
            return (latitude, longitude);
        }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer,
        TransferLocalRef,
        TransferGlobalRef
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    /// <summary>
    /// The main thread's message queue. The host runs Loop on its main thread; Post queues work
    /// for it from any thread.
    /// </summary>
    public sealed class Looper
    {
        readonly System.Collections.Concurrent.BlockingCollection<Action> queue = new System.Collections.Concurrent.BlockingCollection<Action>();
        Thread thread;

        public static Looper MainLooper { get; } = new Looper();

        /// <summary>When the queue last ran work, for the host's idle check.</summary>
        public DateTime LastActivityUtc { get; private set; } = DateTime.UtcNow;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        public int PendingCount => queue.Count;

        /// <summary>Makes the calling thread the main thread, with a context that posts here.</summary>
        public void Prepare()
        {
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
        }

        public void Post(Action action)
        {
            queue.Add(action);
        }

        /// <summary>Runs queued work until the token is cancelled.</summary>
        public void Loop(CancellationToken token)
        {
            try
            {
                foreach (var action in queue.GetConsumingEnumerable(token))
                {
                    LastActivityUtc = DateTime.UtcNow;
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("Unhandled exception on the main thread: " + ex);
                    }
                    LastActivityUtc = DateTime.UtcNow;
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    looper.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        N = 24,
        O = 26,
        R = 30
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;

            public static string Release => "11";
        }
    }

    public interface IBinder
    {
    }
}
