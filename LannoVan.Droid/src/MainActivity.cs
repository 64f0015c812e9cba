/*
 * Android's launcher activity. It sets up Forms, maps, Essentials, the current-activity plugin,
 * the app's services, the geofence listener and the accessibility listener, all before
 * LoadApplication, then loads the shared App. The launching intent and every later intent are
 * checked for a favourite's identity, which is shown on the map.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using LannoVan.Core;
using LannoVan.Core.Api.ValueObjects;
using LannoVan.Core.Geofence;
using LannoVan.Core.Plugins.Geofence;
using LannoVan.Droid.Renderers;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace LannoVan.Droid
{
    /// <summary>
    /// With SingleTop, a notification's intent for this activity, when it is already on top, goes
    /// to OnNewIntent instead of creating another instance.
    /// </summary>
    [Activity(Label = "LannoVan", MainLauncher = true, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Extra of a notification's intent holding the identity of the favourite to show.
        /// </summary>
        public const string LocationIdentityIntentExtraKey = "LocationIdentity";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Ioc.Setup();
            CrossGeofence.Initialize<CrossGeofenceListener>();
            AccessibilityListener.Start();
            // Keeps the saved state in a static for the map renderer, which is created later by
            // LoadApplication.
            CustomMapRenderer.Bundle = savedInstanceState;

            LoadApplication(new App());
            // The launching intent is checked too, so a notification that starts the app opens its
            // favourite.
            DisplayFavouriteLocation(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            DisplayFavouriteLocation(intent);
        }

        /// <summary>
        /// A notification's intent names a favourite; the app shows it on the map.
        /// </summary>
        static void DisplayFavouriteLocation(Intent intent)
        {
            var identity = intent?.GetStringExtra(LocationIdentityIntentExtraKey);
            // An intent without the extra, or with an identity that does not parse, is ignored.
            if (identity != null && LocationIdentity.TryParse(identity, out var locationIdentity))
            {
                // The returned task is discarded, so the caller goes on without waiting for the
                // map to show the favourite.
                _ = App.Current.DisplayFavouriteLocation(locationIdentity);
            }
        }
    }
}
