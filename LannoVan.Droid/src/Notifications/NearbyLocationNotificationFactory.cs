/*
 * Builds and posts the nearby-location alert that opens the app on the chosen location when
 * tapped. The constructor registers the notification channel on Android 8 and later, where posting
 * needs one. DisplayNotification then builds a launch intent that carries the location's Identity
 * and posts the alert tagged with that Identity.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;
using LannoVan.Core.Notifications;
using System;

namespace LannoVan.Droid.Notifications
{
    public class NearbyLocationNotificationFactory : INearbyLocationNotificationFactory
    {
        public static readonly int PendingIntentId = 0;
        /// <summary>
        /// Together with the Identity tag in Notify, this keeps at most one notification per
        /// location, and a repeat for the same location replaces it.
        /// </summary>
        public static int NotificationId = 0;

        // This needs to be unique, if anything changes with notifications, you need to change this.
        public static string NotificationChannelId = "bcb507af-049a-4200-a81c-a02a414d2d56";
        private readonly NotificationChannel notificationChannel;
        private readonly NotificationManagerCompat notificationManager;

        public NearbyLocationNotificationFactory()
        {
            notificationManager = NotificationManagerCompat.From(Application.Context);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channelManager = NotificationManager.FromContext(Application.Context);
                notificationChannel = new NotificationChannel(NotificationChannelId, "Nearby ATMs and Post Offices", NotificationImportance.Default)
                {
                    Description = "Be notified when near your favourite ATMs and Post Offices (which can be turned off in the app settings)"
                };

                // Creating a channel again with an id that already exists keeps the user's
                // settings for it.
                channelManager.CreateNotificationChannel(notificationChannel);
            }
        }

        public void DisplayNotification(NearbyLocationNotification notification)
        {
            // Nothing is shown when there is no notification or no location.
            if (notification?.Location == null)
                return;

            // Creates the intent that will be performed when the notification is clicked
            var intent = Application.Context.PackageManager.GetLaunchIntentForPackage(Application.Context.PackageName);
            intent.PutExtra(MainActivity.LocationIdentityIntentExtraKey, notification.Location.Identity);
            // SingleTop reuses the activity when it is already on top instead of stacking a new
            // one.
            intent.SetFlags(ActivityFlags.SingleTop);
            // A fresh action for each post makes every intent distinct, so the shared request code
            // 0 does not return an earlier PendingIntent that holds an old location extra.
            intent.SetAction("com.telretec.atmlocator:" + DateTime.UtcNow.Ticks);

            // OneShot lets the tap be delivered only once.
            var resultPendingIntent = PendingIntent.GetActivity(Application.Context, PendingIntentId, intent, PendingIntentFlags.OneShot);

            // Builds the notification
            var builder = new NotificationCompat.Builder(Application.Context, NotificationChannelId)
                .SetAutoCancel(true)
                .SetContentTitle(notification.Title)
                .SetContentText("Tap to see details")
                .SetSmallIcon(Resource.Drawable.notification)
                .SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.icon))
                .SetContentIntent(resultPendingIntent)
                .SetGroup("Cash Locator")
                .SetGroupSummary(true)
                .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                .SetDefaults((int)NotificationDefaults.Vibrate | (int)NotificationDefaults.Sound)
                .SetCategory("recommendation");

            // Publish the notification
            var notify = builder.Build();
            notificationManager.Notify(notification.Location.Identity, NotificationId, notify);
        }
    }
}
