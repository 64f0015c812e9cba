/*
 * Sets up the settings screen around the ATM settings view model it is given. Before binding, it
 * turns the stored alert flag off if location reports disabled. It then wires taps on the two
 * switch rows and the distance-units list. Picking a unit marks it as the only selected item,
 * sends a metrics event for miles or kilometers, and saves the view model to the database. On
 * appearing, the master menu is closed and its swipe gesture disabled.
 */
using LannoVan.Core.Controls;
using LannoVan.Core.Database;
using LannoVan.Core.Metrics;
using LannoVan.Core.Utilities;
using LannoVan.Core.ViewModels;
using Plugin.Geolocator.Abstractions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        readonly AtmSettingsViewModel settingsViewModel;

        public SettingsPage(AtmSettingsViewModel viewModel)
        {
            settingsViewModel = viewModel;

            // Check if background geolocation is enabled on app load
            if (settingsViewModel.FavouriteATMAlerts)
            {
                App.GeofenceService?.IsLocationEnabled((state) =>
                {
                     // The flag can only stay on or go off here: a false state turns it off, and
                     // true leaves it unchanged.
                     settingsViewModel.FavouriteATMAlerts = settingsViewModel.FavouriteATMAlerts && state;
                });
            }

            NavigationPage.SetBackButtonTitle(this, "Back");

            InitializeComponent();

            // Wire up loader
            this.SetBinding(Page.IsBusyProperty, new Binding(nameof(AtmSettingsViewModel.DistanceUnitsList), converter: new NullToBoolConverter()));

            BindingContext = settingsViewModel;

            // On non-iOS devices hide the Google maps switch
            if (Device.RuntimePlatform != Device.iOS)
            {
                UseGoogleMapsOnIos.IsVisible = false;
            }

            new AccessibilityChildLabelConcatenator(FavouriteATMAlerts);
            new AccessibilityChildLabelConcatenator(UseGoogleMapsOnIos);

            FavouriteATMAlerts.Tapped += async (s, e) =>
            {
                // Make sure we've got permission to use Always On location before turning on Favourite ATM Alerts
                bool locationAllowed = await App.CheckLocationAlwaysUsePermissionSilently();

                // The switch flips only when permission is granted; otherwise it keeps its state
                // and the user is prompted instead.
                if (locationAllowed)
                {
                    FavouriteATMAlertsSwitch.IsToggled = !FavouriteATMAlertsSwitch.IsToggled;
                }
                else
                {
                    App.PromptUserToAllowPermission(true);
                }
            };

            UseGoogleMapsOnIos.Tapped += (s, e) =>
            {
                UseGoogleMapsOnIosSwitch.IsToggled = !UseGoogleMapsOnIosSwitch.IsToggled;
            };

            // Clearing the selection drops the list's own highlight; the chosen unit is shown
            // through each item's IsSelected instead.
            DistanceUnitsListView.ItemSelected += (s, e) => DistanceUnitsListView.SelectedItem = null;

            DistanceUnitsListView.ItemTapped += async (s, e) => 
            {
                // Clearing every item first ensures exactly one unit ends up selected after the
                // tap.
                foreach (var item in viewModel.DistanceUnitsList)
                {
                    item.IsSelected = false;
                }

                var vm = e.Item as DistanceUnitsListItemViewModel;
                vm.IsSelected = true;
                viewModel.DistanceUnits = vm.UnitName;
                // Any other unit name is still saved, just without a metrics event.
                switch (vm.UnitName)
                {
                    case "Miles":
                        Events.Settings_Distance_Miles.Track();
                        break;
                    case "Kilometers":
                        Events.Settings_Distance_Kilometers.Track();
                        break;
                    default:
                        break;
                }

                // The whole view model is persisted, after DistanceUnits holds the new unit.
                await App.Database.Save(viewModel);
            };

            Title = "Settings";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The chained assignment sets both IsPresented and IsGestureEnabled to false.
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
            NavigationPage.SetHasNavigationBar(this, true);
        }
    }
}
