/*
 * Holds the ATM settings screen state as bindable properties. Each setter ignores an unchanged
 * value, stores the new one and raises PropertyChanged with the property's name; the two toggles
 * also record an analytics event. Turning favourite ATM alerts on is asynchronous: the value is
 * set only after a location permission check, and possibly a prompt, on the main thread. A
 * constructor subscription and a distance-units list handler keep lastSettingsValue in step with
 * AtmSettings, which always yields true.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LannoVan.Core.Constants;
using LannoVan.Core.Metrics;
using SQLite;
using Xamarin.Essentials;

namespace LannoVan.Core.ViewModels
{
    public class AtmSettingsViewModel : INotifyPropertyChanged
    {
        private bool favouriteATMAlerts = true;
        private string distanceUnits;
        private ObservableCollection<DistanceUnitsListItemViewModel> distanceUnitsList;
        private bool hasPresentedTutorial;
        private bool hasPresentedDisclosure;
        private bool hasGrantedPermission;
        /// <summary>
        /// Starts false while AtmSettings always returns true, so the first comparison in either
        /// handler finds a difference.
        /// </summary>
        private bool lastSettingsValue;
        private bool useGoogleMapsOnIos;

        public AtmSettingsViewModel()
        {
            distanceUnitsList = new ObservableCollection<DistanceUnitsListItemViewModel>();

            // Runs for every change this instance raises, so the first change of any other
            // property sets lastSettingsValue to true and later ones update nothing.
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "AtmSettings")
                    return;

                var currentSettingValue = AtmSettings;

                if (currentSettingValue != lastSettingsValue)
                    lastSettingsValue = currentSettingValue;
            };
        }

        /// <summary>
        /// Ignore is the SQLite attribute that keeps this computed property out of the table
        /// mapping.
        /// </summary>
        [Ignore]
        public bool AtmSettings => true;

        public bool UseGoogleMapsOnIos
        {
            get => useGoogleMapsOnIos;
            set
            {
                // An unchanged value returns before the analytics event, so only real toggles are
                // tracked.
                if (useGoogleMapsOnIos == value)
                    return;

                (value ? Events.Settings_UseGoogleMapsOnIos_Enabled : Events.Settings_UseGoogleMapsOnIos_Disabled).Track();
                useGoogleMapsOnIos = value;
                NotifyPropertyChanged();
            }
        }

        public bool HasPresentedTutorial
        {
            get => hasPresentedTutorial;
            set
            {
                if (hasPresentedTutorial == value)
                    return;

                hasPresentedTutorial = value;
                NotifyPropertyChanged();
            }
        }

        public bool HasPresentedDisclosure
        {
            get => hasPresentedDisclosure;
            set
            {
                if (hasPresentedDisclosure == value)
                    return;

                hasPresentedDisclosure = value;
                NotifyPropertyChanged();
            }
        }

        public bool HasGrantedPermission
        {
            get => hasGrantedPermission;
            set
            {
                if (hasGrantedPermission == value)
                    return;

                hasGrantedPermission = value;
                NotifyPropertyChanged();
            }
        }

        public bool FavouriteATMAlerts
        {
            get => favouriteATMAlerts;
            set
            {
                // The event below records the requested value before any permission check, so
                // enabling is tracked even if the stored value ends up false.
                if (favouriteATMAlerts == value)
                    return;

                (value ? Events.Settings_FavouriteATMAlerts_Enabled : Events.Settings_FavouriteATMAlerts_Disabled).Track();
                if (!value)
                {
                    favouriteATMAlerts = false;
                    NotifyPropertyChanged();
                }
                else
                {
                    // The field is untouched until this work finishes, so the getter still returns
                    // false meanwhile; the task is not awaited, so the setter returns at once.
                    MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // Both awaits resume on the main thread, where the change is raised.
                        var hasPermission = await App.CheckLocationAlwaysUsePermissionSilently();

                        if (!hasPermission)
                        {
                            hasPermission = await App.PromptUserToAllowPermission(true);
                        }

                        // The stored value follows the permission outcome, so a refused prompt
                        // leaves alerts off and bindings are told the final value.
                        favouriteATMAlerts = hasPermission;
                        NotifyPropertyChanged();
                    })
                        .ConfigureAwait(false);
                }
            }

        }

        public string DistanceUnits
        {
            get => distanceUnits;
            set
            {
                if (distanceUnits == value)
                    return;
                distanceUnits = value;
                NotifyPropertyChanged();
            }
        }

        public ObservableCollection<DistanceUnitsListItemViewModel> DistanceUnitsList
        {
            get => distanceUnitsList;
            set
            {
                // Reference comparison: assigning the same list instance does nothing and adds no
                // second handler.
                if (distanceUnitsList == value)
                    return;
                distanceUnitsList = value;
                NotifyPropertyChanged();
                // Only lists assigned through this setter get the handler; the list created in the
                // constructor gets none.
                RegisterDistanceUnitsListCollectionChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RegisterDistanceUnitsListCollectionChanged()
        {
            // On any list change, raises a change named Settings only while lastSettingsValue
            // still differs from AtmSettings; once either handler has set it, later list changes
            // raise nothing.
            DistanceUnitsList.CollectionChanged += (s, e) =>
            {
                var currentSettingValue = AtmSettings;

                if (currentSettingValue != lastSettingsValue)
                {
                    NotifyPropertyChanged("Settings");
                    lastSettingsValue = currentSettingValue;
                }
            };
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters pass no argument.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Pass-through of a shared constant; no change is ever raised for it.
        /// </summary>
        public string ServiceAlertText => LinkConstants.ServiceAlertText;
    }
}
