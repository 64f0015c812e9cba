// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init installs a headless Xamarin.Forms
// platform whose main thread is the Android stand-in's main looper.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.VisualElement), typeof(DefaultRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Page), typeof(PageRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Button), typeof(Xamarin.Forms.Platform.Android.AppCompat.ButtonRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.SearchBar), typeof(SearchBarRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Maps.Map), typeof(Xamarin.Forms.Maps.Android.MapRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.CarouselView), typeof(CarouselViewRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(WebViewRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        internal static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // The idiom is always Phone here, whereas Xamarin.Forms on a device picks phone or
            // tablet from the screen configuration.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new string[0]);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        /// <summary>
        /// The screen metrics are fixed at 720x1280 pixels, scale 2 and 360x640 units on any
        /// device, whereas Xamarin.Forms reads them from the display.
        /// </summary>
        sealed class AndroidDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(720, 1280);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 2;
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// This returns an empty dictionary, so the system styles that Xamarin.Forms supplies
            /// on Android are absent.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        sealed class Deserializer : IDeserializer
        {
            /// <summary>
            /// Application.Properties always load empty here and saves are dropped, whereas
            /// Xamarin.Forms keeps them in a file in isolated storage.
            /// </summary>
            public Task<IDictionary<string, object>> DeserializePropertiesAsync() =>
                Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());

            public Task SerializePropertiesAsync(IDictionary<string, object> properties) => Task.CompletedTask;
        }

        /// <summary>Sends the animation ticks on the main looper while animations run.</summary>
        sealed class LooperTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals(16)), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        sealed class AndroidPlatformServices : IPlatformServices
        {
            static readonly HashSet<Timer> timers = new HashSet<Timer>();

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// This is always Light, whereas Xamarin.Forms reads the system's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
                }
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Large: return 22;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await new HttpClient().GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }

            /// <summary>
            /// This throws, whereas Xamarin.Forms returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) =>
                Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.ToString())));

            /// <summary>
            /// Runs the callback on the main looper every interval while it returns true.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (callback())
                    {
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        lock (timers) timers.Remove(timer);
                        timer.Dispose();
                    }
                }));
                lock (timers) timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication()
            {
            }

            /// <summary>
            /// Text takes 7 units a character on 20-unit lines; other views take 48 by 48.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Sizes are estimated from text length, whereas Xamarin.Forms measures the
                // renderer's native Android view.
                var text = (view as Label)?.Text ?? (view as Button)?.Text;
                if (text == null)
                {
                    return new SizeRequest(new Size(Math.Min(48, widthConstraint), Math.Min(48, heightConstraint)));
                }
                var width = Math.Min(text.Length * 7.0, double.IsInfinity(widthConstraint) ? text.Length * 7.0 : widthConstraint);
                var lines = width <= 0 ? 1 : Math.Ceiling(text.Length * 7.0 / width);
                return new SizeRequest(new Size(width, Math.Max(1, lines) * 20));
            }
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Hands the device geocoder to Xamarin.Forms.Maps' Geocoder.
        /// </summary>
        public static void Init(Android.App.Activity activity, Bundle bundle)
        {
            // Only the address-to-position lookup is set here, whereas Xamarin.Forms.Maps also
            // registers the reverse lookup.
            Xamarin.Forms.Maps.Geocoder.GetPositionsForAddressAsyncFunc = async address =>
            {
                var addresses = await new Android.Locations.Geocoder(activity).GetFromLocationNameAsync(address, 5).ConfigureAwait(false);
                var positions = new List<Xamarin.Forms.Maps.Position>();
                foreach (var a in addresses)
                {
                    positions.Add(new Xamarin.Forms.Maps.Position(a.Latitude, a.Longitude));
                }
                return positions;
            };
            IsInitialized = true;
        }
    }
}
