using LannoVan.Core.Database;
using LannoVan.Core.Helpers;
using LannoVan.Core.Maps;
using LannoVan.Core.Notifications;
using LannoVan.Droid.Database;
using LannoVan.Droid.Gms;
using LannoVan.Droid.Helpers;
using LannoVan.Droid.Maps;
using LannoVan.Droid.Notifications;
using Xamarin.Forms;

namespace LannoVan.Droid
{
    /// <summary>
    /// Registers the Android implementations of the shared code's services.
    /// </summary>
    public static class Ioc
    {
        static bool isSetUp;

        /// <summary>
        /// Both the activity and the geofence service call this; only the first call registers.
        /// </summary>
        public static void Setup()
        {
            if (isSetUp)
            {
                return;
            }
            isSetUp = true;

            DependencyService.Register<ISQLiteConnectionFactory, SQLiteConnectionFactory>();
            DependencyService.Register<IScreenReaderState, AndroidScreenReaderState>();
            DependencyService.Register<ILocationImageResolver, LocationImageResolver>();
            DependencyService.Register<ILocationAutocompleterFactory, GoogleLocationAutocompleteFactory>();
            DependencyService.Register<INearbyLocationNotificationFactory, NearbyLocationNotificationFactory>();
        }
    }
}
