/*
 * Holds app-wide ATM preferences: the tutorial flag, favourite-location alerts, the iOS map choice
 * and distance units. It raises PropertyChanged for binding through NotifyPropertyChanged.
 * Toggling alerts or the map option records a metrics event first, and turning alerts on only
 * takes effect after a location-permission check run on the main thread.
 */
namespace LannoVan.ViewModels
{
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using Constants;
	using Metrics;
	using SQLite;
	using Xamarin.Forms;

	public class AtmSettingsViewModel : INotifyPropertyChanged
	{
		#region Public Members

		/// <summary>
		/// The list is created through the field, so no CollectionChanged handler is attached until
		/// DistanceUnitsList is assigned a different collection.
		/// </summary>
		public AtmSettingsViewModel()
		{
			distanceUnitsList = new ObservableCollection<DistanceUnitsListItemViewModel>();

			PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(AtmSettings))
				{
					return;
				}

				var atmSettings = AtmSettings;

				if (atmSettings != lastSettingsValue)
				{
					lastSettingsValue = atmSettings;
				}
			};
		}

		private bool hasPresentedTutorial;
		/// <summary>
		/// Notifies on every assignment, even when the value is unchanged.
		/// </summary>
		public bool HasPresentedTutorial
		{
			get => hasPresentedTutorial;
			set
			{
				hasPresentedTutorial = value;
				NotifyPropertyChanged(nameof(HasPresentedTutorial));
			}
		}

		private bool favouriteATMAlerts = true;
		/// <summary>
		/// Defaults to true. Setting the current value returns without tracking. Turning alerts off
		/// applies at once. Turning them on leaves the field untouched here; the callback first
		/// checks permission silently and prompts only if that fails.
		/// </summary>
		public bool FavouriteATMAlerts
		{
			get => favouriteATMAlerts;
			set
			{
				if (favouriteATMAlerts == value)
				{
					return;
				}

				MetricExtensions.Track(value ? Events.EnablesLocationAlertsFromFavourites : Events.DisabledLocationAlertsFromFavourites);

				if (!value)
				{
					favouriteATMAlerts = false;
					NotifyPropertyChanged(nameof(FavouriteATMAlerts));
					return;
				}

				Device.BeginInvokeOnMainThread(async () =>
				{
					var granted = App.CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(false).GetAwaiter().GetResult();

					if (!granted)
					{
						granted = await App.PromptUserToAllowPermission(true);
					}

					// Applied on the main thread after the prompt resolves, so a refused permission
					// leaves alerts off and bindings see the setter's true request revert to false.
					favouriteATMAlerts = granted;
					NotifyPropertyChanged(nameof(FavouriteATMAlerts));
				});
			}
		}

        [Ignore]
		public bool AtmSettings => true;

		/// <summary>
		/// Tracks a metrics event and notifies on every assignment, even when the value is
		/// unchanged.
		/// </summary>
		public bool UseGoogleMapsOnIos {
			get => useGoogleMapsOnIos;
			set {
				MetricExtensions.Track(value ? Events.EnabledGoogleMaps : Events.DisabledGoogleMaps);
				useGoogleMapsOnIos = value;
				NotifyPropertyChanged(nameof(UseGoogleMapsOnIos));
			}
		}

		#region Atm Settings

		private bool useGoogleMapsOnIos;

		private string distanceUnits;
		/// <summary>
		/// Notifies on every assignment, even when the value is unchanged.
		/// </summary>
		public string DistanceUnits
		{
			get => distanceUnits;
			set
			{
				distanceUnits = value;
				NotifyPropertyChanged(nameof(DistanceUnits));
			}
		}

		private ObservableCollection<DistanceUnitsListItemViewModel> distanceUnitsList;
		/// <summary>
		/// Replacing the list with a different instance notifies and hooks the new collection's
		/// CollectionChanged.
		/// </summary>
		public ObservableCollection<DistanceUnitsListItemViewModel> DistanceUnitsList
		{
			get => distanceUnitsList;
			set
			{
				if (distanceUnitsList != value)
				{
					distanceUnitsList = value;
					NotifyPropertyChanged(nameof(DistanceUnitsList));

					RegisterDistanceUnitsListCollectionChanged();
				}
			}
		}

		#endregion

		#endregion

		#region Private Members

		private bool lastSettingsValue = false;

		private void RegisterDistanceUnitsListCollectionChanged()
		{
			DistanceUnitsList.CollectionChanged += (s, e) =>
			{
				var atmSettings = AtmSettings;

				if (atmSettings != lastSettingsValue)
				{
					NotifyPropertyChanged("Settings");

					lastSettingsValue = atmSettings;
				}
			};
		}

		#endregion

		#region INotifyPropertyChanged Implementation

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// CallerMemberName fills in the calling property's name when no argument is passed.
		/// </summary>
		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		public string ServiceAlertText => LinkConstants.ServiceAlertText;
	}
}
