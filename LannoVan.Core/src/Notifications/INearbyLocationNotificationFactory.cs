/*
 * Contract with a single method that displays a given nearby-location notification.
 */
namespace LannoVan.Core.Notifications
{
    public interface INearbyLocationNotificationFactory
    {
        void DisplayNotification(NearbyLocationNotification notification);
    }
}
