using LannoVan.Core.Plugins.Geofence;
using System.Reflection;

namespace LannoVan.Core.Helpers
{
	/// <summary>
	/// Switches the iOS geofence plugin's "Always Use" prompt on and off through reflection.
	/// </summary>
	public class GeofencePermissionNotificationHelper
	{
		/// <summary>
		/// The ide.samuelkarani.geofence_plugin.IGeofence implementation for iOS has a RequestLocationPermission property,
		/// which if set to true, will prompt the user to allow "Always Use" permissions when ANY geofence is triggered.
		/// Because this prompt is unnecessarily intrusive for a feature the user may not want, and it is completely optional to the
		/// rest of the application (hence using the Xamarin wrapped version of the plugin - https://www.nuget.org/packages/Plugin.Geofence/1.0.8)
		/// we instead set this property to false when adding/removing geofences.
		/// </summary>
		/// <param name="newState">
		/// NOTE that the new value the property is set to does not control
		/// whether geofences are active for the device - it will continue to
		/// monitor geofences as long as StartMonitoring has been called.
		/// It should be set to true if we ever want to display a prompt to
		/// the user asking whether they want to allow "Always Use" location
		/// permissions, perhaps in an "optional extras" section in the settings?
		/// </param>
		public static void SetRequestLocationPermissionOnImplementation(IGeofence geofenceImpl, bool newState)
		{
			// A null implementation, or one without this property, makes the call a no-op.
			PropertyInfo property = geofenceImpl?.GetType().GetRuntimeProperty("RequestLocationPermission");
			if (property == null)
			{
				return;
			}

			property.SetValue(geofenceImpl, newState);
		}
	}
}
