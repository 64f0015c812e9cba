/*
 * Android service that does no work of its own on start: OnCreate runs Ioc.Setup first, Sticky
 * asks Android to recreate the service after its process is killed, and returning null from OnBind
 * means it cannot be bound.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace LannoVan.Droid.Helpers
{
    [Service]
    public class GeofenceService : Service
    {
        public override void OnCreate()
        {
            base.OnCreate();
            Ioc.Setup();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
