// Stand-in for Xamarin.Essentials on Android (the served package is a reference assembly whose
// device calls throw): the main thread is the Android stand-in's main looper, and permissions,
// location, compass, launcher and maps read or change the Android stand-in's device state.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Does nothing; Xamarin.Essentials stores the activity and registers for its lifecycle
        /// callbacks here.
        /// </summary>
        public static void Init(Android.App.Activity activity, Bundle bundle)
        {
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => Looper.MainLooper.IsCurrentThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                Looper.MainLooper.Post(action);
            }
        }

        public static Task InvokeOnMainThreadAsync(Action action) =>
            InvokeOnMainThreadAsync((Func<object>)(() => { action(); return null; }));

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (IsMainThread)
            {
                return Task.FromResult(func());
            }
            var source = new TaskCompletionSource<T>();
            Looper.MainLooper.Post(() =>
            {
                try
                {
                    source.TrySetResult(func());
                }
                catch (Exception ex)
                {
                    source.TrySetException(ex);
                }
            });
            return source.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) =>
            InvokeOnMainThreadAsync<object>(async () => { await funcTask().ConfigureAwait(false); return null; });

        /// <summary>Starts the task on the main thread; completes when it does.</summary>
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) =>
            InvokeOnMainThreadAsync<Task<T>>((Func<Task<T>>)funcTask).Unwrap();
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }

    public static partial class Permissions
    {
        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        /// <summary>Location while the app is in use; granted also when "always" is.</summary>
        public class LocationWhenInUse : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(DeviceState.LocationWhenInUseGranted ? PermissionStatus.Granted : PermissionStatus.Denied);

            public override Task<PermissionStatus> RequestAsync() =>
                Task.FromResult(DeviceState.LocationWhenInUseGranted || DeviceState.AnswerLocationPrompt(false) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        /// <summary>Location in the background too.</summary>
        public class LocationAlways : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(DeviceState.LocationAlwaysGranted ? PermissionStatus.Granted : PermissionStatus.Denied);

            public override Task<PermissionStatus> RequestAsync() =>
                Task.FromResult(DeviceState.LocationAlwaysGranted || DeviceState.AnswerLocationPrompt(true) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();
    }

    public static class DeviceInfo
    {
        public static Version Version => new Version(Build.VERSION.Release + ".0");
    }

    public static class AppInfo
    {
        /// <summary>Opens the app's page in the device settings.</summary>
        public static void ShowSettingsUI() =>
            Android.App.Application.Context.StartActivity(new Intent("android.settings.APPLICATION_DETAILS_SETTINGS",
                Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
    }

    public enum SensorSpeed
    {
        Default,
        UI,
        Game,
        Fastest
    }

    public readonly struct CompassData
    {
        public CompassData(double headingMagneticNorth)
        {
            HeadingMagneticNorth = headingMagneticNorth;
        }

        public double HeadingMagneticNorth { get; }
    }

    public class CompassChangedEventArgs : EventArgs
    {
        public CompassChangedEventArgs(CompassData reading)
        {
            Reading = reading;
        }

        public CompassData Reading { get; }
    }

    /// <summary>Reports the device's heading on start and whenever it changes.</summary>
    public static class Compass
    {
        public static bool IsMonitoring { get; private set; }

        public static event EventHandler<CompassChangedEventArgs> ReadingChanged;

        public static void Start(SensorSpeed sensorSpeed)
        {
            if (IsMonitoring)
            {
                throw new InvalidOperationException("Compass has already been started.");
            }
            IsMonitoring = true;
            DeviceState.HeadingChanged += OnHeadingChanged;
            // Reports a reading at once; the real compass waits for its sensor, uses sensorSpeed,
            // and throws FeatureNotSupportedException on devices without one.
            OnHeadingChanged();
        }

        public static void Stop()
        {
            if (!IsMonitoring)
            {
                return;
            }
            IsMonitoring = false;
            DeviceState.HeadingChanged -= OnHeadingChanged;
        }

        static void OnHeadingChanged() =>
            ReadingChanged?.Invoke(null, new CompassChangedEventArgs(new CompassData(DeviceState.Heading)));
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>The device's location; null when it has no fix.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            // Throws at once without prompting; Xamarin.Essentials first requests the permission
            // and faults the returned task if it is refused. The request's accuracy and timeout
            // are ignored.
            if (!DeviceState.LocationWhenInUseGranted)
            {
                throw new PermissionException("LocationWhenInUse permission was not granted: Denied");
            }
            var location = DeviceState.Location;
            return Task.FromResult(location.HasValue ? new Location(location.Value.Latitude, location.Value.Longitude) : null);
        }
    }

    public static class Launcher
    {
        /// <summary>
        /// The answer comes from the scheme alone; Xamarin.Essentials asks the package manager
        /// whether an installed app can handle the link.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri) => CanOpenAsync(new Uri(uri));

        /// <summary>Web, phone and mail links open in the device's apps.</summary>
        public static Task<bool> CanOpenAsync(Uri uri) =>
            Task.FromResult(uri.IsAbsoluteUri && (uri.Scheme == "http" || uri.Scheme == "https" || uri.Scheme == "tel" || uri.Scheme == "mailto"));

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri)));
            return Task.CompletedTask;
        }
    }

    public enum NavigationMode
    {
        None,
        Default,
        Bicycling,
        Driving,
        Transit,
        Walking
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }

        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        /// <summary>Opens the device's maps app at the place, as a geo: link.</summary>
        public static Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            // NavigationMode is ignored here, while Xamarin.Essentials builds a navigation link
            // when one is set.
            var point = string.Format(CultureInfo.InvariantCulture, "{0},{1}", latitude, longitude);
            var uri = $"geo:{point}?q={point}" + (string.IsNullOrWhiteSpace(options?.Name) ? "" : "(" + Uri.EscapeDataString(options.Name) + ")");
            Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)));
            return Task.CompletedTask;
        }
    }
}
