/*
 * Builds and drives the app's sidebar: a set of search-filter rows, each a layout paired with a
 * switch, plus navigation rows for operators, settings, favourites and other pages. Initialize
 * wires every row's tap and toggle events and sets up screen-reader text for each row, so that
 * tapping a row flips its switch and the announced state follows. The page keeps
 * InstitutionSubtext in step with the advanced-search view model's operator list, but only between
 * OnAppearing and OnDisappearing. Tapping the operators or favourites rows can start a background
 * refresh from App.Api; navigation or map display then goes ahead without waiting for it, and an
 * alert is shown on the main thread if the refresh fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LannoVan.Core.Api;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Constants;
using LannoVan.Core.Controls;
using LannoVan.Core.Database;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using Xamarin.Essentials;
using LannoVan.Core.ViewModels;
using SQLite;

namespace LannoVan.Core
{
	public partial class SidebarPage : ContentPage
	{
        public SQLiteConnection Database;
        /// <summary>
        /// Each filter row's layout paired with the switch inside it; filled once in Initialize and
        /// walked there to attach the tap, toggle and accessibility handlers.
        /// </summary>
        public List<(Layout<View> filterLayout, Switch filterSwitch)> Filters;
        private static Page institutionListPage;

        public AtmAdvancedSearchViewModel AdvancedSearchViewModel { get; }
        public AtmSettingsViewModel SettingsViewModel { get; }
        private TestEnvironmentPageViewModel testEnvironmentPageViewModel { get; set; }

	    public string InstitutionSubtext
	    {
	        // The value is held in a bindable property, so XAML bindings pick up every assignment
	        // made by UpdateInstitutionsText.
	        get => (string)GetValue(InstitutionSubtextProperty);
	        set => SetValue(InstitutionSubtextProperty, value);
        }

        /// <summary>
        /// Reads false when App.Current.MasterPage is null. Being computed, it has no change
        /// notification of its own; the constructor raises one whenever the master page's
        /// IsPresentedChanged fires.
        /// </summary>
        public bool IsPresented => App.Current.MasterPage?.IsPresented ?? false;

        public string CashText => LinkConstants.CashAtTheTill;

        public bool IsJalmelioVisible => !App.HideJalmelioChanges;
        public bool IsBankingHubsVisible => !App.HideBankingHubsChanges;
        public bool IsWithdrawCoinsVisible => !App.HideWithdrawCoins;
        public bool ShowTestElements => App.IsInternalTestEnvironment;
        /// <summary>
        /// InternalTestText and VersionText never both carry the version: in the internal test
        /// environment it appears in the test text, otherwise in the version element.
        /// </summary>
        public string InternalTestText => App.IsInternalTestEnvironment ? App.VersionText : "";
        public bool ShowVersionElement => !App.IsInternalTestEnvironment;
        public string VersionText => App.IsInternalTestEnvironment ? "" : App.VersionText ?? "";

	    public SidebarPage(AtmAdvancedSearchViewModel viewModel, AtmSettingsViewModel settingsViewModel)
	    {
	        AdvancedSearchViewModel = viewModel;
	        SettingsViewModel = settingsViewModel;
            testEnvironmentPageViewModel = new TestEnvironmentPageViewModel();
            // Subscribed before InitializeComponent, but the handler only touches IWantToLabel
            // when the event fires later. Each time the sidebar opens, screen-reader focus is
            // moved to the filter header label.
            App.Current.MasterPage.IsPresentedChanged += (sender, e) =>
            {
                OnPropertyChanged(nameof(IsPresented));

                if (IsPresented)
                {
                    iOSAccessibility.SendScreenChangedNotification(IWantToLabel, -1);
                    AndroidAccessibility.SendFocusEvent(IWantToLabel);
                }
            };

            InitializeComponent();
	        Initialize();
	    }

	    private void Initialize()
	    {
	        Filters = new List<(Layout<View> filterLayout, Switch filterSwitch)>
	        {
	            (WithdrawNotesLayout, WithdrawNotesSwitch),
	            (FiversLayout, FiversSwitch),
	            (WithdrawCoinsLayout, WithdrawCoinsSwitch),
	            (DepositNotesLayout, DepositNotesSwitch),
	            (DepositCoinsLayout,  DepositCoinsSwitch),
	            (FreeToUseLayout, FreeToUseSwitch),
	            (PinManagementLayout, PinManagementSwitch),
	            (BalanceEnquiryLayout, BalanceEnquirySwitch),
	            (SomeoneToHelpLayout, SomeoneToHelpSwitch),
	            (WheelchairLayout, WheelchairSwitch),
	            (StepFreeLayout, StepFreeSwitch),
	            (HearingLoopLayout, HearingLoopSwitch),
	            (AudioLayout, AudioSwitch),
	            (IncludeAtmsLayout, IncludeAtmsSwitch),
	            (IncludePostOfficesLayout, IncludePostOfficesSwitch),
	            (CashAtTheTillLayout, CashAtTheTillSwitch),
	            (IncludeBankingHubsLayout, IncludeBankingHubsSwitch),
	            (IncludeJalmelioCashbackLayout, IncludeJalmelioCashbackPointSwitch),
	        };

	        var includedLayouts = new List<Layout<View>>
	        {
	            WithdrawNotesLayout, FiversLayout, WithdrawCoinsLayout, DepositNotesLayout, DepositCoinsLayout,
	            FreeToUseLayout, PinManagementLayout, BalanceEnquiryLayout, SomeoneToHelpLayout, WheelchairLayout,
	            StepFreeLayout, HearingLoopLayout, AudioLayout, IncludeAtmsLayout, IncludePostOfficesLayout,
                IncludeBankingHubsLayout, CashAtTheTillLayout, IncludeJalmelioCashbackLayout,
                ShowAllBanksLayout, ShowSettingsLayout, FavouritesLayout, TutorialLayout, AdviceLayout, AboutLayout
	        };

	        // The page is its own binding context, so the XAML binds directly to properties such
	        // as IsJalmelioVisible and InstitutionSubtext.
	        BindingContext = this;

	        // Set the Concatenator for all listed layouts
	        foreach (var includedLayout in includedLayouts)
	        {
	            // Every row, filter or navigation, gets a concatenator so that a screen reader
	            // reads the row's child labels as one item.
	            includedLayout.SetValue(ConcatenatorProperty, new AccessibilityChildLabelConcatenator(includedLayout));
	        }

	        foreach (var (layout, @switch) in Filters)
	        {
	            var tappableLayout = layout as TappableStackLayout;
	            // Toggled is handled for every switch, so a change made by tapping the row or by
	            // the switch itself reaches SwitchToggledHandler.
	            @switch.Toggled += SwitchToggledHandler;
	            AndroidAccessibility.SetClickableAction(tappableLayout, "Tap to toggle filter");

	            // Rows that are not TappableStackLayout keep their switch handler but get no
	            // row-tap handling or initial accessibility value.
	            if (tappableLayout == null)
	                continue;

	            tappableLayout.Tapped += FilterTapHandler;

                iOSAccessibility.SetAccessibilityValue(tappableLayout, @switch.IsToggled ? "On" : "Off");

	            if (Device.RuntimePlatform == Device.Android)
	            {
	                // Every filter layout is also in includedLayouts, so a concatenator was already
	                // set on it above; the announced text becomes the row's labels followed by ",
	                // on" or ", off".
	                if (tappableLayout.GetValue(ConcatenatorProperty) is AccessibilityChildLabelConcatenator concatenator)
	                {
	                    // The existing generator is captured before Text is replaced. The new
	                    // lambda calls the captured one, so reading concatenator.Text inside it
	                    // would make it call itself endlessly. For example, a row whose labels
	                    // read "Step free" announces "Step free, on".
	                    var baseTextGenerator = concatenator.Text;
	                    concatenator.Text = () => $"{baseTextGenerator()}, {(@switch.IsToggled ? "on" : "off")}";
	                    concatenator.Update();
	                }
	            }
	        }

	        ShowAllBanksLayout.Tapped += ShowAllBanksLayout_Tapped;
	        ShowSettingsLayout.Tapped += ShowSettingsLayout_Tapped;
	        FavouritesLayout.Tapped += FavouritesLayout_Tapped;
            // The lambdas let the Task-returning handlers be attached to the Tapped event.
            TutorialLayout.Tapped += async (s, e) => await TutorialLayout_Tapped(s, e);
            AdviceLayout.Tapped += async (s, e) => await AdviceLayout_Tapped(s, e);
	        AboutLayout.Tapped += async (s, e) => await AboutLayout_Tapped(s, e);
            EnvironmentTab.Tapped +=  async (s, e) => await EnvironmentTab_Tapped(s, e);
	        MenuHeader.Tapped += MenuHeader_Tapped;

	        iOSAccessibility.SetAccessibilityTraits(IWantToLabel, iOSAccessibility.UIAccessibilityTraits.Header);
	        AndroidAccessibility.SetContentDescription(IWantToLabel, "Search filters");
	        AndroidAccessibility.SetFocusable(IWantToLabel, true);

	        Task.Run(() =>
	        {
	            // Runs on a background task. It adds one list item per distance unit and marks
	            // only the unit equal to the current setting as selected.
	            var distanceUnits = DistanceUnitsExtensions.ReturnAllAsList();

	            foreach (var unit in distanceUnits)
	            {
	                if (unit == SettingsViewModel.DistanceUnits)
	                {
	                    SettingsViewModel.DistanceUnitsList.Add(new DistanceUnitsListItemViewModel { UnitName = unit, IsSelected = true });
	                }
	                else
	                {
	                    SettingsViewModel.DistanceUnitsList.Add(new DistanceUnitsListItemViewModel { UnitName = unit });
	                }
	            }
            });
        }

        private void SwitchToggledHandler(object sender, ToggledEventArgs args)
        {
            // A disabled switch changes no accessibility state.
            if (!(sender is Switch @switch) || !@switch.IsEnabled)
                return;

            // The switch's direct parent must be a layout with at least one Label child; otherwise
            // nothing is updated.
            if (!(@switch.Parent is Layout<View> filterLayout) || !(filterLayout.Children.OfType<Label>().FirstOrDefault() is Label))
                return;

            iOSAccessibility.SetAccessibilityValue(filterLayout, args.Value ? "On" : "Off");

            // On Android the concatenator's text already ends with the switch's state.
            if (filterLayout.GetValue(ConcatenatorProperty) is AccessibilityChildLabelConcatenator concatenator)
            {
                // Text() is read again here so the Android description picks up the switch's new
                // state.
                AndroidAccessibility.SetContentDescription(filterLayout, concatenator.Text());
            }
        }

	    private void FilterTapHandler(object sender, EventArgs args)
	    {
	        if (!(sender is TappableStackLayout layout))
	            return;

	        var @switch = layout.Children.OfType<Switch>().FirstOrDefault();

	        if (@switch == null || !@switch.IsEnabled)
	            return;

	        // Flipping IsToggled raises Toggled, so SwitchToggledHandler then updates the iOS
	        // value and the Android description.
	        @switch.IsToggled = !@switch.IsToggled;

	        if (Device.RuntimePlatform == Device.Android)
	        {
	            (layout.GetValue(ConcatenatorProperty) as AccessibilityChildLabelConcatenator)?.Update();

	            AndroidAccessibility.SendFocusEvent(layout);
	        }
	    }

        protected override void OnAppearing ()
        {
            base.OnAppearing();

            // This subscription is paired with the removal in OnDisappearing, which keeps repeated
            // appearances from adding the handler more than once.
            AdvancedSearchViewModel.PropertyChanged += AdvancedSearchViewModel_PropertyChanged;

            UpdateInstitutionsText();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            AdvancedSearchViewModel.PropertyChanged -= AdvancedSearchViewModel_PropertyChanged;
            // Once the sidebar is hidden, the view model is told that it has changed, so the
            // filter choices made here can be acted on.
            AdvancedSearchViewModel.TriggerViewModelChanged();
        }

        private void AdvancedSearchViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to InstitutionList refreshes the subtext; changes to other properties
            // are ignored.
            if (e.PropertyName == nameof(AtmAdvancedSearchViewModel.InstitutionList))
            {
                UpdateInstitutionsText();
            }
        }

        public void UpdateInstitutionsText()
        {
            if (AdvancedSearchViewModel.InstitutionList == null)
            {
                InstitutionSubtext =  "";
            }
            else
            {
                var filterOnCount = AdvancedSearchViewModel.InstitutionList.Count(ins => ins.WillFilter);
                // Filtering counts only when some operators, but not all, are selected. For
                // example, 3 of 10 gives "Showing 3 Operators" and 1 of 10 gives "Showing 1
                // Operator"; 0 or 10 of 10 gives "Showing all Operators".
                var shouldFilter = filterOnCount > 0 && filterOnCount < AdvancedSearchViewModel.InstitutionList.Count;
                if (shouldFilter)
                {
                    InstitutionSubtext = "Showing " + filterOnCount + " Operator" + (filterOnCount == 1 ? "" : "s");
                }
                else
                {
                    InstitutionSubtext = "Showing all Operators";
                }
            }
        }

        private void ShowAllBanksLayout_Tapped (object sender, EventArgs e)
	    {
            // The refresh starts only if the list has not been refreshed since it was loaded from
            // the database and no refresh is already running, so repeated taps do not start
            // overlapping fetches.
            if (!AdvancedSearchViewModel.HasUpdatedInstitutionListSinceDatabaseLoad
                && !AdvancedSearchViewModel.CurrentlyUpdatingInstitutionListWithServer)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await AdvancedSearchViewModel.UpdateInstitutionListWithRemoteServer(App.Api).ConfigureAwait(false);
                        // The view model is saved only after a successful remote update, so the
                        // stored list changes only when new data arrived.
                        await App.Database.Save(AdvancedSearchViewModel).ConfigureAwait(false);
                    }
                    catch
                    {
                        // Any exception from either the fetch or the save ends up here and shows
                        // the no-internet alert. DisplayAlert is marshalled to the main thread
                        // because this code runs on a background task.
                        MainThread.BeginInvokeOnMainThread(() => DisplayAlert("Operators list may be outdated", "No internet connection was available to fetch the latest list of ATM Operators, so the list you see here may not be the latest available.", "OK"));
                    }
                });
            }

            // The page is pushed at once, without waiting for the background refresh, so the list
            // can change while it is already on screen.
            App.Current.NavigationPage.PushAsync(App.Current.InstitutionsListPage);
        }

	    private void MenuHeader_Tapped(object sender, EventArgs e)
	    {
	        // The page sends itself as the sender of the hide-sidebar message, leaving the hiding
	        // to whatever subscribes to that name.
	        MessagingCenter.Send<Page>(this, MasterPage.HideSidebarName);
	    }

	    private void ShowSettingsLayout_Tapped (object sender, EventArgs e)
	    {
            // Returns early when a SettingsPage is already on top of the stack, so repeated taps
            // do not stack duplicate settings pages.
            if (App.Current.NavigationPage.Navigation.NavigationStack.LastOrDefault() is SettingsPage)
            {
                return;
            }

            App.Current.NavigationPage.PushAsync(new SettingsPage(SettingsViewModel));
	    }

        private void FavouritesLayout_Tapped(object sender, EventArgs e)
        {
            // With no favourites, only an alert is shown; the map and the sidebar stay as they
            // are.
            if (!App.FavouriteLocations.Any())
            {
                DisplayAlert("No favourite locations", $"You can add ATMs, { LinkConstants.CashAtTheTill } and Post Offices to your favourites list by tapping the star icon when viewing the details of a location.", "OK");
            }
            else
            {
                // Same guard as the operators list: one background refresh per database load, and
                // none while one is already in progress.
                if (!App.FavouriteLocations.HasUpdatedWithServerSinceDatabaseLoad
                    && !App.FavouriteLocations.CurrentlyUpdatingWithServer)
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            await App.FavouriteLocations.UpdateWithRemoteServer(App.Api);
                        }
                        catch (Exception)
                        {
                            MainThread.BeginInvokeOnMainThread(() => DisplayAlert("Favourite locations may be outdated", "No internet connection was available to check for new information for your favourite ATMs and Post Offices, so the data you see may not be the latest available.", "OK"));
                        }
                    });
                }

                // The map shows the favourites and the sidebar closes straight away; any
                // background refresh still running finishes afterwards.
                App.Current.MapPage.DisplayFavouriteLocations();
                App.Current.MasterPage.IsPresented = false;
            }
        }
	}
}
