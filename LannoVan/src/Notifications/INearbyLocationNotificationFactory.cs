/*
 * Contract that takes a NearbyLocationNotification and displays it.
 */
namespace LannoVan.Notifications
{
	public interface INearbyLocationNotificationFactory
    {
		void DisplayNotification(NearbyLocationNotification notification);
	}
}
