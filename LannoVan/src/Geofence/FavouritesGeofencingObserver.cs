/*
 * Keeps the geofence plugin's regions in step with the favourites repository, one circular region
 * per favourite, keyed by the location's Identity. The constructor subscribes to
 * CollectionChanged, clears all existing regions and then assigns IsEnabled. Because the field
 * starts false, assigning true starts an asynchronous ToggleEnabled that re-adds every favourite,
 * while assigning false changes nothing. Each add or remove first awaits CheckForPermissions,
 * which may prompt the user. Completed toggles raise PropertyChanged and a MessagingCenter message
 * carrying the new state.
 */
using LannoVan.Api.Entities;
using LannoVan.Database;
using LannoVan.Helpers;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LannoVan.Geofence
{
	public class FavouritesGeofencingObserver : BindableObject
	{
		/// <summary>
		/// Static and writable. A new value affects only regions added afterwards.
		/// </summary>
		public static double GeofenceRadiusMeters = 100.0;
		public static readonly string MessagingCenterEnableName = nameof(FavouritesGeofencingObserver) + "_IsEnabled";
		private readonly FavouritesRepository repository;
		private bool isEnabled;

		public FavouritesGeofencingObserver(FavouritesRepository repository, bool isEnabled = true)
		{
			this.repository = repository;
			this.repository.CollectionChanged += Repository_CollectionChanged;

			/*
			Because the repository.CollectionChanged method uses await,
			it doesn't always get called before this constructor exits.
			Temporarily tell the app to stop asking for permissions before
			removing all geofences when Resetting, so that the user doesn't
			improperly get asked for permission to "Always Use" their location.
			*/
			if (!isEnabled)
			{
				// The permission-request flag is switched off only around this removal and turned
				// back on right after.
				GeofencePermissionNotificationHelper.SetRequestLocationPermissionOnImplementation(App.GeofenceService, false);
			}
			RemoveAllGeofences();
			if (!isEnabled)
			{
				GeofencePermissionNotificationHelper.SetRequestLocationPermissionOnImplementation(App.GeofenceService, true);
			}

			IsEnabled = isEnabled;
		}

		public bool IsEnabled
		{
			get => isEnabled;
			// Not waited for, so the calling thread is never blocked on the permission check. The
			// property keeps returning the old value until the toggle finishes.
			set => ToggleEnabled(value).ConfigureAwait(false).GetAwaiter();
		}

		/// <summary>
		/// Detaches the handler from the repository when the observer is finalized.
		/// </summary>
		~FavouritesGeofencingObserver()
		{
			repository.CollectionChanged -= Repository_CollectionChanged;
		}

		private async Task ToggleEnabled(bool newState)
		{
			// A repeated value does nothing, which is why the constructor's false assignment
			// starts no work.
			if (newState == isEnabled)
			{
				return;
			}

			if (!newState)
			{
				DebugHelpers.L("FavouritesGeofencingObserver is being disabled");
				GeofencePermissionNotificationHelper.SetRequestLocationPermissionOnImplementation(App.GeofenceService, false);
				// If permission is refused, the existing regions stay but the observer still
				// records itself as disabled below.
				if (await CheckForPermissions())
				{
					RemoveAllGeofences();
				}
				GeofencePermissionNotificationHelper.SetRequestLocationPermissionOnImplementation(App.GeofenceService, true);
			}
			else
			{
				DebugHelpers.L("FavouritesGeofencingObserver is being enabled");
				if (await CheckForPermissions())
				{
					RemoveAllGeofences();
					foreach (var location in repository)
					{
						AddGeofence(location);
					}
				}
			}

			// Set only after the awaited work, so IsEnabled reports the old value until the toggle
			// completes.
			isEnabled = newState;
			OnPropertyChanged(nameof(IsEnabled));
			// Subscribers listen on MessagingCenterEnableName and receive the new bool state.
			MessagingCenter.Send(this, MessagingCenterEnableName, newState);
		}

		private async void Repository_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (!isEnabled)
			{
				return;
			}

			// Checked on every collection change, so a change can trigger a permission prompt.
			if (!await CheckForPermissions())
			{
				return;
			}

			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (LocationBase location in e.NewItems)
					{
						AddGeofence(location);
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					foreach (LocationBase location in e.OldItems)
					{
						RemoveGeofence(location);
					}
					break;

				case NotifyCollectionChangedAction.Reset:
					// Reset carries no item lists, so every region is cleared and rebuilt from the
					// repository's current contents.
					RemoveAllGeofences();
					foreach (LocationBase location in repository)
					{
						AddGeofence(location);
					}
					break;

				case NotifyCollectionChangedAction.Replace:
					foreach (LocationBase location in e.OldItems)
					{
						RemoveGeofence(location);
					}
					foreach (LocationBase location in e.NewItems)
					{
						AddGeofence(location);
					}
					break;
			}
		}

		private void AddGeofence(LocationBase location)
		{
			// The region id is the location's Identity, which CrossGeofenceListener parses back
			// into a LocationIdentity.
			App.GeofenceService?.StartMonitoring(
				new Plugin.Geofence.GeofenceCircularRegion(
					location.Identity,
					location.Latitude,
					location.Longitude,
					GeofenceRadiusMeters,
					true,
					true,
					false,
					false,
					true,
					true,
					true,
					true
					));
		}

		private void RemoveGeofence(LocationBase location)
		{
			App.GeofenceService?.StopMonitoring(location.Identity);
		}

		private void RemoveAllGeofences()
		{
			// Only acts while the service reports monitoring. The ids are copied into a list
			// before StopMonitoring changes Regions.
			if (App.GeofenceService != null && App.GeofenceService.IsMonitoring)
			{
				App.GeofenceService.StopMonitoring(
					App.GeofenceService.Regions.Select(x => x.Value.Id).ToList()
					);
			}
		}

		private async Task<bool> CheckForPermissions()
		{
			// The silent check runs first, and the user is prompted only when it fails.
			bool success = await App.CheckLocationAlwaysUsePermissionSilently();
			if (!success)
			{
				success = await App.PromptUserToAllowPermission(true).ConfigureAwait(false);
			}
			return success;
		}
	}
}
