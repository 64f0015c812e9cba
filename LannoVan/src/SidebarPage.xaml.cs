/*
 * Drives the app's slide-out menu: filter switches, an operator-count subtitle, and taps that open
 * the operator list, settings, favourites, tutorial and two web pages. The constructor builds the
 * XAML, then wires every row. Each filter row gets an accessibility label helper and tap and
 * toggle handlers, so tapping a row flips its switch and the resulting Toggled event refreshes
 * what screen readers announce. The subtitle follows the search view model only while the page is
 * visible, because the listener is attached in OnAppearing and removed in OnDisappearing. Network
 * refreshes run in the background, while navigation goes ahead at once with the data already held.
 */
using LannoVan.Api.Entities;
using LannoVan.Api.Entities.Interfaces;
using LannoVan.Constants;
using LannoVan.Controls;
using LannoVan.Database;
using LannoVan.Metrics;
using LannoVan.ViewModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan
{
    ///<summary>
    /// This page corresponds to the nav drawer-style menu.
    ///</summary>
    public partial class SidebarPage : ContentPage
    {
        #region Fields and Properties
        public SQLiteConnection Database;

        /// <summary>
        /// Shared search filter state; its InstitutionList feeds the subtitle and is refreshed and
        /// saved by the operator list tap.
        /// </summary>
        public AtmAdvancedSearchViewModel AdvancedSearchViewModel { get; }

        /// <summary>
        /// Settings state handed to every SettingsPage created here; Initialize fills its
        /// DistanceUnitsList.
        /// </summary>
        public AtmSettingsViewModel SettingsViewModel { get; }

        /// <summary>
        /// An useful list of all the Xamarin switches on this page's UI. 
        /// </summary>
        public List<(Layout<View> Layout, Switch)> Filters;

        /// <summary>
        /// Subtitle under the operator row, stored in a bindable property so XAML bindings refresh;
        /// only UpdateInstitutionsText writes it.
        /// </summary>
        public string InstitutionSubtext
        {
            get => (string)GetValue(InstitutionSubtextProperty);
            set => SetValue(InstitutionSubtextProperty, value);
        }
        #endregion

        #region Initialisation

        public SidebarPage(AtmAdvancedSearchViewModel viewModel, AtmSettingsViewModel settingsViewModel)
        {
            AdvancedSearchViewModel = viewModel;
            SettingsViewModel = settingsViewModel;

            // Raising IsPresented here keeps bindings on it in step with the drawer; on opening,
            // screen-reader focus moves to the filters heading so the drawer's content is
            // announced first.
            App.Current.MasterPage.IsPresentedChanged += (sender, e) => {
                OnPropertyChanged(nameof(IsPresented));
                if (IsPresented)
                {
                    iOSAccessibility.SendScreenChangedNotification(SearchFiltersLabel, -1);
                    AndroidAccessibility.SendFocusEvent(SearchFiltersLabel);
                }
            };

            // Must run before Initialize, which reads the named XAML elements.
            InitializeComponent();
            Initialize();
        }

        private void Initialize()
        {
            // Only the six rows that own a switch; ShowAllBanks, Settings, Favourites, Tutorial,
            // Advice and About are plain navigation rows.
            Filters = new List<(Layout<View> Layout, Switch)>()
            {
                (WheelchairLayout, WheelchairSwitch),
                (AudioLayout, AudioSwitch),
                (PinManagementLayout, PinManagementSwitch),
                (FiversLayout, FiversSwitch),
                (FreeToUseLayout, FreeToUseSwitch),
                (IncludePostOfficesLayout, IncludePostOfficesSwitch),
            };

            // All twelve tappable rows, filter rows included, so each one gets a combined
            // accessibility label.
            var tappableLayouts = new List<Layout<View>>()
            {
                WheelchairLayout,
                AudioLayout,
                PinManagementLayout,
                FiversLayout,
                FreeToUseLayout,
                ShowAllBanksLayout,
                IncludePostOfficesLayout,
                ShowSettingsLayout,
                FavouritesLayout,
                TutorialLayout,
                AdviceLayout,
                AboutLayout
            };

            // Bindings in the XAML resolve against this page's own properties such as IsPresented,
            // InstitutionSubtext and CashText.
            BindingContext = this;

            foreach (Layout<View> layout in tappableLayouts)
            {
                // This must come before the Filters loop, which reads the helper back from each
                // filter row on Android.
                layout.SetValue(ConcatenatorProperty, new AccessibilityChildLabelConcatenator(layout));
            }

            foreach (var (layout, @switch) in Filters)
            {
                var tappable = layout as TappableStackLayout;
                // Toggled fires both for taps on the switch itself and for FilterTapHandler's
                // programmatic flips, so both paths share one accessibility update.
                @switch.Toggled += SwitchToggledHandler;

                AndroidAccessibility.SetClickableAction(tappable, "Tap to toggle filter");
                if (tappable != null)
                {
                    tappable.Tapped += FilterTapHandler;
                    // Initial iOS accessibility value reflects the switch state as loaded from
                    // XAML and bindings.
                    iOSAccessibility.SetAccessibilityValue(tappable, (@switch.IsToggled) ? "On" : "Off");

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        var concatenator = tappable.GetValue(SidebarPage.ConcatenatorProperty) as AccessibilityChildLabelConcatenator;
                        var baseTextGenerator = concatenator.Text;
                        // Wraps the existing text generator rather than replacing it, so the label
                        // text is kept and the state is appended: a row whose label reads "Audio"
                        // is announced as "Audio, on" or "Audio, off".
                        concatenator.Text = () => baseTextGenerator() + ", " + ((@switch.IsToggled) ? "on" : "off");
                        concatenator.Update();
                    }
                }
            }

            ShowAllBanksLayout.Tapped += ShowAllBanksLayout_Tapped;
            ShowSettingsLayout.Tapped += ShowSettingsLayout_Tapped;
            FavouritesLayout.Tapped += FavouritesLayout_Tapped;
            TutorialLayout.Tapped += TutorialLayout_Tapped;

            AdviceLayout.Tapped += AdviceLayout_Tapped;
            AboutLayout.Tapped += AboutLayout_Tapped;

            MenuHeader.Tapped += MenuHeader_Tapped;

            iOSAccessibility.SetAccessibilityTraits(SearchFiltersLabel, iOSAccessibility.UIAccessibilityTraits.Header);
            AndroidAccessibility.SetContentDescription(SearchFiltersLabel, "Search filters");
            AndroidAccessibility.SetFocusable(SearchFiltersLabel, true);

            // Builds the distance-unit choices in the background, one item per unit name. Only the
            // name equal to the current DistanceUnits is marked selected. If none matches, no item
            // is selected.
            Task.Run(() =>
            {
                var allDistanceStrings = DistanceUnitsExtensions.ReturnAllAsList();
                foreach (var units in allDistanceStrings)
                {
                    if (units == SettingsViewModel.DistanceUnits)
                    {
                        SettingsViewModel.DistanceUnitsList.Add(new DistanceUnitsListItemViewModel()
                        {
                            UnitName = units,
                            IsSelected = true
                        });
                    }
                    else
                    {
                        SettingsViewModel.DistanceUnitsList.Add(new DistanceUnitsListItemViewModel()
                        {
                            UnitName = units
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Keeps a row's accessibility state in line with its switch. It only acts when the
        /// switch's parent is a layout that also holds a Label.
        /// </summary>
        private void SwitchToggledHandler(object sender, ToggledEventArgs args)
        {
            if (!(sender is Switch @switch)) return;

            var layout = @switch.Parent as Layout<View>;

            var label = layout?.Children.OfType<Label>().FirstOrDefault();
            if (layout != null && label != null)
            {
                // Uses args.Value, the new state, because this runs after the toggle has happened.
                iOSAccessibility.SetAccessibilityValue(layout, (args.Value) ? "On" : "Off");
                if (layout.GetValue(SidebarPage.ConcatenatorProperty) is AccessibilityChildLabelConcatenator concat)
                {
                    // On Android the concatenator's text already ends with the switch's state.
                    AndroidAccessibility.SetContentDescription(layout, concat.Text());
                }
            }
        }

        /// <summary>
        /// Makes the whole row act as the switch. Flipping IsToggled raises Toggled, so
        /// SwitchToggledHandler runs as well.
        /// </summary>
        private void FilterTapHandler(object sender, EventArgs args)
        {
            if (!(sender is TappableStackLayout tappable)) return;

            var @switch = (tappable.Children.OfType<Switch>().FirstOrDefault());
            if (@switch != null)
            {
                // Rows without a Switch child are ignored.
                @switch.IsToggled = !@switch.IsToggled;

                if (Device.RuntimePlatform == Device.Android)
                {
                    (tappable.GetValue(SidebarPage.ConcatenatorProperty) as AccessibilityChildLabelConcatenator)?.Update();
                    // Re-sends focus so TalkBack announces the row's refreshed text, including the
                    // new on or off state.
                    AndroidAccessibility.SendFocusEvent(tappable);
                }
            }
        }
        #endregion;

        #region Public Properties

        /// <summary>
        /// Reads false when the master page is not yet available, so bindings stay valid during
        /// startup.
        /// </summary>
        public bool IsPresented => App.Current.MasterPage?.IsPresented ?? false;

        public string CashText => LinkConstants.CashAtTheTill;
        #endregion

        #region Page Events

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing so the handler is attached once per
            // appearance.
            AdvancedSearchViewModel.PropertyChanged += AdvancedSearchViewModel_PropertyChanged;

            // Refreshes right away, because InstitutionList may have changed while the page was
            // hidden and no event was heard.
            UpdateInstitutionsText();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The handler is removed before TriggerViewModelChanged runs, so any notification it
            // raises does not come back into this page.
            AdvancedSearchViewModel.PropertyChanged -= AdvancedSearchViewModel_PropertyChanged;
            AdvancedSearchViewModel.TriggerViewModelChanged();
        }

        private void AdvancedSearchViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InstitutionList")
            {
                UpdateInstitutionsText();
            }
        }

        /// <summary>
        /// A partial selection gives a count, and otherwise the text reads all. With 3 of 10
        /// operators filtering it reads "Showing 3 Operators", and with 1 of 10 "Showing 1
        /// Operator". With 0 or 10 of 10 it reads "Showing all Operators". A null list blanks the
        /// text.
        /// </summary>
        public void UpdateInstitutionsText()
        {
            if (AdvancedSearchViewModel.InstitutionList == null)
            {
                InstitutionSubtext = "";
                return;
            }

            int selectedCount = AdvancedSearchViewModel.InstitutionList.Count(ins => ins.WillFilter);

            if (selectedCount > 0 && selectedCount < AdvancedSearchViewModel.InstitutionList.Count)
            {
                InstitutionSubtext = "Showing " + selectedCount.ToString() + " Operator" + ((selectedCount == 1) ? "" : "s");
            }
            else
            {
                InstitutionSubtext = "Showing all Operators";
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The refresh starts only if the list has not been updated since the database load and no
        /// update is already running, which stops repeated taps from starting parallel fetches.
        /// </summary>
        private void ShowAllBanksLayout_Tapped(object sender, EventArgs e)
        {
            // try and update with latest list, if not just get what's there in the database
            if (!AdvancedSearchViewModel.HasUpdatedInstitutionListSinceDatabaseLoad && !AdvancedSearchViewModel.CurrentlyUpdatingInstitutionListWithServer)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        // The save happens only after a successful update; any exception from
                        // either step skips the save and falls through to the alert.
                        await AdvancedSearchViewModel.UpdateInstitutionListWithRemoteServer(App.Api)
                            .ConfigureAwait(false);
                        await App.Database.Save(AdvancedSearchViewModel)
                            .ConfigureAwait(false);
                    }
                    catch
                    {
                        // The alert is marshalled to the UI thread because the catch runs on a
                        // pool thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Operators list may be outdated",
                                "No internet connection was available to fetch the latest list of ATM Operators, so the list you see here may not be the latest available.",
                                "OK");
                        });
                    }
                });
            }

            // The push is not held back by the refresh. The list page opens at once with what is
            // loaded and changes if the background update finishes.
            App.Current.NavigationPage.PushAsync(App.Current.InstitutionsListPage);
        }

        private static Page institutionListPage;

        private void MenuHeader_Tapped(object sender, EventArgs e)
        {
            // Asks the master page, through MessagingCenter, to hide the drawer rather than
            // changing IsPresented directly.
            MessagingCenter.Send<Page>(this, MasterPage.HideSidebarName);
        }

        private void ShowSettingsLayout_Tapped(object sender, EventArgs e)
        {
            // Stops a second SettingsPage being stacked when settings is already the top page.
            if (App.Current.NavigationPage.Navigation.NavigationStack.LastOrDefault() is SettingsPage)
            {
                // it's already loaded - don't bother
                return;
            }

            // A fresh page each time, but it shares the same SettingsViewModel, so settings
            // persist across visits.
            App.Current.NavigationPage.PushAsync(new SettingsPage(SettingsViewModel));
        }

        private void FavouritesLayout_Tapped(object sender, EventArgs e)
        {
            // With no favourites it shows guidance and returns, leaving the drawer open and
            // starting no refresh.
            if (!App.FavouriteLocations.Any())
            {
                DisplayAlert("No favourite locations",
                    "You can add ATMs, "+LinkConstants.CashAtTheTill+" and Post Offices to your favourites list by tapping the star icon when viewing the details of a location.", "OK");
                return;
            }

            // try and update with latest list, if not just get what's there in the database
            if (!App.FavouriteLocations.HasUpdatedWithServerSinceDatabaseLoad && !App.FavouriteLocations.CurrentlyUpdatingWithServer)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await App.FavouriteLocations.UpdateWithRemoteServer(App.Api);
                    }
                    catch (Exception)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Favourite locations may be outdated",
                                "No internet connection was available to check for new information for your favourite ATMs and Post Offices, so the data you see may not be the latest available.",
                                "OK");
                        });
                    }
                });
            }

            // Shows the favourites already loaded straight away; the background update may refine
            // them later.
            App.Current.MapPage.DisplayFavouriteLocations();

            // hide the drawer
            App.Current.MasterPage.IsPresented = false;
        }

        /// <summary>
        /// Matches any WebPage on top, so the Advice and About rows each do nothing while either
        /// web page is showing.
        /// </summary>
        private static bool IsCurrentPageWebPage()
            => App.Current.NavigationPage.Navigation.NavigationStack.LastOrDefault() is WebPage;

        private void AdviceLayout_Tapped(object sender, EventArgs e)
        {
            // do nothing if advice webpage is already showing
            if (IsCurrentPageWebPage()) return;

            // load advice url
            var advicePage = new WebPage
            {
                Title = "Advice and guidance"
            };
            advicePage.WebView.Source = AdviceUrl;
            // Closing the drawer and turning off its swipe gesture keep the drawer from opening
            // over the web content.
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
            Events.AdviceGuidance_Opened.Track();

            App.Current.NavigationPage.PushAsync(advicePage);

            // If the user navigates to a new URL via a link click, don't let them - open it in the browser instead.
            advicePage.WebView.Navigating += async (navSender, navE) =>
            {
                var source = (UrlWebViewSource)((WebView)navSender).Source;

                // Cancel only if we're navigating elsewhere (different url) to load the website
                if (navE.Url != source.Url)
                {
                    var url = navE.Url;

                    // URLs that contain a particular content host have their prefix replaced
                    // before opening, so links go to the other address instead.
                    if (navE.Url.Contains("cms.northway.example"))
                    {
                        url = navE.Url.Replace("https://cms.northway.example", "http://northway.example");
                    }

                    navE.Cancel = true;
                    // Opening is attempted only when the launcher reports it can open the URL;
                    // otherwise the link is dropped without a message.
                    if (await Launcher.CanOpenAsync(url))
                    {
                        await Launcher.OpenAsync(url);
                    }
                }
            };

            // Tracks the close whenever the page disappears from view.
            advicePage.Disappearing += (s, e2) => {
                Events.AdviceGuidance_Closed.Track();
            };
        }

        private void AboutLayout_Tapped(object sender, EventArgs e)
        {
            // do nothing if about webpage is already showing
            if (IsCurrentPageWebPage()) return;

            // load about url
            var aboutLAILinkPage = new WebPage
            {
                Title = "About Northway"
            };
            // Same pattern as the advice page: drawer closed and gestures off, analytics opened
            // event, push, then external handling of links.
            aboutLAILinkPage.WebView.Source = AboutLinkUrl;
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
            Events.AboutLink_Opened.Track();

            App.Current.NavigationPage.PushAsync(aboutLAILinkPage);

            // As with the advice page, only navigation away from the loaded source is cancelled
            // and sent to the launcher.
            aboutLAILinkPage.WebView.Navigating += async (navSender, navE) =>
            {
                var source = (UrlWebViewSource)((WebView)navSender).Source;

                // Cancel only if we're navigating elsewhere (different url) to load the website
                if (navE.Url != source.Url)
                {
                    var url = navE.Url;

                    if (navE.Url.Contains("cms.northway.example"))
                    {
                        url = navE.Url.Replace("https://cms.northway.example", "http://northway.example");
                    }

                    navE.Cancel = true;
                    if (await Launcher.CanOpenAsync(url))
                    {
                        await Launcher.OpenAsync(url);
                    }
                }
            };

            aboutLAILinkPage.Disappearing += (s, e2) => {
                Events.AboutLink_Closed.Track();
            };
        }

        /// <summary>
        /// With a screen reader on, it opens the accessible tutorial, which allows going back.
        /// Otherwise it opens the visual tutorial without a skip confirmation.
        /// </summary>
        private async void TutorialLayout_Tapped(object sender, EventArgs e)
        {
            Page tutorialPage = null;
            if (App.IsScreenReaderEnabled)
            {
                tutorialPage = new AccessibleTutorialPage
                {
                    AllowBackButton = true
                };
            }
            else
            {
                tutorialPage = new TutorialPage
                {
                    AskBeforeSkipping = false
                };
            }
            // The drawer is shut and its gesture disabled before the push, so the tutorial covers
            // the screen with no drawer swiping over it.
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
            await App.Current.NavigationPage.PushAsync(tutorialPage);
        }

        #endregion
    }
}
