/*
 * A settings screen that binds its controls to an AtmSettingsViewModel. Tapping a row flips its
 * switch. Tapping a distance unit marks that unit alone as selected, records an analytics event
 * and saves the view model to the app database. While the page is shown, the master drawer is
 * closed and its swipe gesture is turned off.
 */
using System;
using System.Threading.Tasks;

using LannoVan.Metrics;
using LannoVan.ViewModels;
using LannoVan.Database;
using Xamarin.Forms;
using LannoVan.Utilities;

namespace LannoVan
{
    public partial class SettingsPage : ContentPage
    {
        private readonly AtmSettingsViewModel settingsViewModel;

        public SettingsPage(AtmSettingsViewModel viewModel)
        {
            this.settingsViewModel = viewModel;

            if (settingsViewModel.FavouriteATMAlerts)
            {
                // Only clears the alerts flag, never sets it: the &= turns a saved "on" off when
                // location is off.
                App.GeofenceService?.IsLocationEnabled(state => settingsViewModel.FavouriteATMAlerts &= state);
            }

            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent();
            // IsBusy follows DistanceUnitsList through NullToBoolConverter. The binding is made
            // before BindingContext is assigned and resolves once the context is set.
            this.SetBinding(IsBusyProperty,
                            new Binding("DistanceUnitsList", BindingMode.Default, new NullToBoolConverter()));
            BindingContext = settingsViewModel;

            if (Device.RuntimePlatform != Device.iOS)
            {
                UseGoogleMapsOnIos.IsVisible = false;
            }

            new AccessibilityChildLabelConcatenator(FavouriteATMAlerts);
            new AccessibilityChildLabelConcatenator(UseGoogleMapsOnIos);

            FavouriteATMAlerts.Tapped += async (s, e) =>
            {
                // The switch flips only if background location permission is already granted.
                // Otherwise the user is prompted, and the switch keeps its current value.
                if (await App.CheckLocationAlwaysUsePermissionSilently())
                {
                    FavouriteATMAlertsSwitch.IsToggled = !FavouriteATMAlertsSwitch.IsToggled;
                }
                else
                {
                    App.PromptUserToAllowPermission(switchingToGeofencePopup: true);
                }
            };

            UseGoogleMapsOnIos.Tapped += (s, e) =>
            {
                UseGoogleMapsOnIosSwitch.IsToggled = !UseGoogleMapsOnIosSwitch.IsToggled;
            };

            DistanceUnitsListView.ItemSelected += (s, e) =>
            {
                // Clearing the selection at once means the same row can be tapped again. The
                // chosen unit is shown through IsSelected, not through the list's selection.
                DistanceUnitsListView.SelectedItem = null;
            };

            DistanceUnitsListView.ItemTapped += async (s, e) =>
            {
                // Every flag is cleared first, so only the tapped unit ends up with IsSelected
                // set.
                foreach (var item in viewModel.DistanceUnitsList)
                {
                    item.IsSelected = false;
                }

                var selectedTappedItem = e.Item as DistanceUnitsListItemViewModel;
                selectedTappedItem.IsSelected = true;
                viewModel.DistanceUnits = selectedTappedItem.UnitName;
                // A unit name other than these two sends no event but is still saved.
                switch (selectedTappedItem.UnitName)
                {
                    case "Miles":
                        Events.Settings_Distance_Miles.Track();
                        break;
                    case "Kilometers":
                        Events.Settings_Distance_Kilometers.Track();
                        break;
                }

                await App.Database.Save(viewModel);
            };

            Title = "Settings";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The chained assignment sets both properties to false, so the drawer is closed and
            // cannot be swiped open.
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
            NavigationPage.SetHasNavigationBar(this, true);
        }
    }
}
