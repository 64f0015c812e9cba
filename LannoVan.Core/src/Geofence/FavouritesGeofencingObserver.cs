/*
 * Keeps the geofence service's monitored regions in step with the favourites repository. On
 * construction it subscribes to CollectionChanged, clears the regions already monitored, then
 * applies the requested enabled state. Enabling checks location permission, clears all regions and
 * adds a circular region for each favourite on the main thread; disabling clears them all. While
 * enabled, repository additions, removals, replacements and resets add or remove the matching
 * regions, each keyed by the location's Identity.
 */
using LannoVan.Core.Database;
using LannoVan.Core.Extensions;
using LannoVan.Core.Helpers;
using LannoVan.Core.Plugins.Geofence;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LannoVan.Core.Geofence
{
    public class FavouritesGeofencingObserver : BindableObject
    {
        private readonly FavouritesRepository repository;

        /// <summary>
        /// This value is public and mutable, and AddGeofence reads it each time it builds a region,
        /// so a change applies to regions added afterwards.
        /// </summary>
        public static double GeofenceRadiusMeters = 100;
        /// <summary>
        /// The message name sent through MessagingCenter with the new state after each
        /// ToggleEnabled call that actually changes the state.
        /// </summary>
        public static readonly string MessagingCenterEnableName = nameof(FavouritesGeofencingObserver) + "_IsEnabled";

        public FavouritesGeofencingObserver(FavouritesRepository repository, bool isEnabled = true)
        {
            this.repository = repository;
            this.repository.CollectionChanged += (async (s,e) => await Repository_CollectionChanged(s, e).ConfigureAwait(false));

            // When the observer is constructed disabled, the permission request setting is turned
            // off while the existing regions are removed, then turned back on. ToggleEnabled uses
            // the same sequence when disabling.
            if (!isEnabled)
            {
                GeofencePermissionNotificationHelper.SetRequestLocationPermissionOnImplementation(App.GeofenceService, false);
            }

            RemoveAllGeofences();

            if (!isEnabled)
            {
                GeofencePermissionNotificationHelper.SetRequestLocationPermissionOnImplementation(App.GeofenceService, true);
            }

            // The backing field starts false. Assigning false therefore makes ToggleEnabled return
            // at once, while assigning true runs the full enable path.
            IsEnabled = isEnabled;
        }

        private bool isEnabled;
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                // The toggle is started but not awaited. The getter keeps returning the old value
                // until ToggleEnabled sets the field after its awaits; listeners learn of the
                // change through PropertyChanged and the message.
                ToggleEnabled(value).ConfigureAwait(false).GetAwaiter();
            }
        }

        ~FavouritesGeofencingObserver()
        {
            repository.CollectionChanged -= (async (s,e) => await Repository_CollectionChanged(s,e).ConfigureAwait(false));
        }

        private async Task ToggleEnabled(bool newState)
        {
            // Setting the current state again sends no PropertyChanged and no message.
            if (newState == isEnabled)
            {
                return;
            }


            if (!newState)
            {
                DebugHelpers.L("ToggleEnabled: FavouritesGeofencingObserver is being disabled");
                GeofencePermissionNotificationHelper.SetRequestLocationPermissionOnImplementation(App.GeofenceService, false);
                RemoveAllGeofences();
                GeofencePermissionNotificationHelper.SetRequestLocationPermissionOnImplementation(App.GeofenceService, true);
            }
            else
            {
                DebugHelpers.L("ToggleEnabled:FavouritesGeofencingObserver is being enabled");
                // If permission is not granted, no regions are added, yet isEnabled is still set
                // to true below. Later collection changes re-check permission and are ignored
                // until it is granted.
                if (await CheckForPermissions().ConfigureAwait(false))
                {
                    RemoveAllGeofences();
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        foreach(var item in repository)
                        {
                            AddGeofence(item);
                        }
                    }).ConfigureAwait(false);
                }
            }

            isEnabled = newState;

            OnPropertyChanged(nameof(IsEnabled));
            MessagingCenter.Send(this, MessagingCenterEnableName, newState);
        }

        private async Task Repository_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Changes that arrive while disabled or without permission are not replayed. Only a
            // later disable and enable rebuilds the regions from the repository.
            if (!isEnabled || !await CheckForPermissions().ConfigureAwait(false))
            {
                return;
            }

            // Items are cast to LocationBase, so any other item type throws InvalidCastException.
            // Move and any other unlisted action change no regions.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach(var location in e.NewItems)
                    {
                        AddGeofence((Api.Entities.LocationBase)location);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var location in e.OldItems)
                    {
                        RemoveGeofence((Api.Entities.LocationBase)location);
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    RemoveAllGeofences();
                    foreach(var atm in repository)
                    {
                        AddGeofence((Api.Entities.LocationBase)atm);
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    foreach (var atm in e.OldItems)
                    {
                        RemoveGeofence((Api.Entities.LocationBase)atm);
                    }
                    foreach (var atm in e.NewItems)
                    {
                        AddGeofence((Api.Entities.LocationBase)atm);
                    }
                    break;
            }
        }
        
        /// <summary>
        /// When App.GeofenceService is null, this method and RemoveGeofence do nothing. Otherwise
        /// the region is keyed by location.Identity, so removing by the same Identity stops it.
        /// </summary>
        private void AddGeofence(Api.Entities.LocationBase location)
        {
            if (App.GeofenceService != null)
            {
                App.GeofenceService.StartMonitoring(
                    new GeofenceCircularRegion(location.Identity, location.Latitude, location.Longitude, GeofenceRadiusMeters));
            }
        }
        
        private void RemoveGeofence(Api.Entities.LocationBase location)
        {
            App.GeofenceService?.StopMonitoring(location.Identity);
        }

        private void RemoveAllGeofences()
        {
            if (App.GeofenceService != null && App.GeofenceService.IsMonitoring)
            {
                // Nothing is stopped unless the service reports that it is monitoring. The ids are
                // copied into a list before StopMonitoring is called.
                App.GeofenceService.StopMonitoring(App.GeofenceService.Regions.Select(x => x.Value.Id).ToList());
            }
        }

        private async Task<bool> CheckForPermissions()
        {
            // Permission is first checked without prompting. The user is prompted only if that
            // check fails and App.Current.HasGrantedPermission is true; otherwise false is
            // returned without asking.
            bool hasAlwaysUsePermission = await App.CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(false);
            if (!hasAlwaysUsePermission && App.Current.HasGrantedPermission)
            {
                hasAlwaysUsePermission = await App.PromptUserToAllowPermission(true).ConfigureAwait(false);
            }
            return hasAlwaysUsePermission;
        }
    }
}
