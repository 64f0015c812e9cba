/*
 * Builds the app's flyout shell: a sidebar as the flyout and a navigation stack rooted at the map
 * page as the detail, and records itself and these pages on App.Current. On startup it silently
 * checks when-in-use location permission, then pushes a disclosure page on first run or the
 * tutorial otherwise. Each pushed page is chained to the next step by a Popped handler that
 * removes itself once its own page is popped. After the tutorial it saves settings, silently
 * checks always-use permission and runs the initial search. MessagingCenter messages open and
 * close the sidebar.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Threading.Tasks;
using LannoVan.Core.ViewModels;
using LannoVan.Core.Database;
using LannoVan.Core.Helpers;

namespace LannoVan.Core
{
    public partial class MasterPage : FlyoutPage
    {
        /// <summary>
        /// Message names other pages send through MessagingCenter, with a Page sender, to open or
        /// close the sidebar.
        /// </summary>
        public static readonly string ShowSidebarName = "ShowSidebarPage";
        public static readonly string HideSidebarName = "HideSidebarPage";
        readonly AtmAdvancedSearchViewModel advancedSearchViewModel;
        readonly AtmSettingsViewModel settingsViewModel;

        public MasterPage(AtmAdvancedSearchViewModel advancedSearchViewModel, AtmSettingsViewModel settingsViewModel)
        {
            this.advancedSearchViewModel = advancedSearchViewModel;
            this.settingsViewModel = settingsViewModel;
            // Called before the sidebar and map page are built with this view model.
            this.advancedSearchViewModel.UpdateHashCode();

            InitializeComponent();
            Initialize();
        }

        void Initialize()
        {
            MessagingCenter.Subscribe<Page>(this, ShowSidebarName, (senderPage) =>
            {
                IsPresented = true;
            });

            MessagingCenter.Subscribe<Page>(this, HideSidebarName, (senderPage) =>
            {
                IsPresented = false;
            });

            App.Current.MasterPage = this;
            // The chained assignment makes the same SidebarPage instance both the flyout and
            // App.Current.SidebarPage.
            Flyout = App.Current.SidebarPage = new SidebarPage(advancedSearchViewModel, settingsViewModel);
            App.Current.MapPage = new MapPage(advancedSearchViewModel, settingsViewModel)
            {
                FirstAppearanceAction = async () => await App.Current.DoInitialSearch().ConfigureAwait(false)
            };
            // Disclosure and tutorial pages are pushed onto this stack over the map page, which is
            // why DoInitialSearch below checks CurrentPage.
            Detail = App.Current.NavigationPage = new NavigationPage(App.Current.MapPage);

            ShowDisclosureView();
            // Subscribed after the flyout and detail are set up.
            IsPresentedChanged += MasterPage_IsPresentedChanged;
        }

        void ShowDisclosureView()
        {
            // Started without being awaited, so the disclosure logic below runs without waiting
            // for this permission check.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await App.CheckLocationWhenInUsePermissionSilently().ConfigureAwait(false);
            }).ConfigureAwait(false).GetAwaiter();

            // When the disclosure was already shown, only the tutorial can follow, and only if it
            // has not been shown yet.
            if (App.Current.HasPresentedDisclosureView)
            {
                if (!settingsViewModel.HasPresentedTutorial) {
                    MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await ShowTutorialView().ConfigureAwait(false);
                    }).ConfigureAwait(false).GetAwaiter();
                }
                return;
            }

            var viewModel = new DisclosureViewModel();
            // Runs when the disclosure page reports the user's choice; the choice is saved once
            // before any system prompt appears.
            viewModel.ShowPermission += async (bool granted) =>
            {
                settingsViewModel.HasGrantedPermission = granted;
                await App.Database.Save(settingsViewModel).ConfigureAwait(false);
                if (granted)
                {
                    DebugHelpers.L("granting permission, prompting user!");
                    if (await App.CheckLocationPermissionOrPromptUserToAllow(settingsViewModel.HasPresentedTutorial, false).ConfigureAwait(false))
                    {
                        settingsViewModel.HasGrantedPermission = true;
                        settingsViewModel.HasPresentedDisclosure = true;
                    }
                    else
                    {
                        var hasPermission = false;
                        // When the prompt reports failure, only iOS rechecks when-in-use
                        // permission silently; on other platforms hasPermission stays false and
                        // both flags are cleared.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            hasPermission = await App.CheckLocationWhenInUsePermissionSilently().ConfigureAwait(false);
                        }

                        if (hasPermission)
                        {
                            settingsViewModel.HasGrantedPermission = true;
                            settingsViewModel.HasPresentedDisclosure = true;
                        }
                        else
                        {
                            settingsViewModel.HasGrantedPermission = false;
                            settingsViewModel.HasPresentedDisclosure = false;
                        }
                    }

                    DebugHelpers.L($"User has { (settingsViewModel.HasGrantedPermission ? "granted" : "denied")} location permission, saving choice");
                    await App.Database.Save(settingsViewModel).ConfigureAwait(false);
                }
                else
                {
                    DebugHelpers.L("User has denied location, no prompt shown!");
                    // Declining still marks the disclosure as presented, unlike a failed prompt,
                    // which leaves it false.
                    settingsViewModel.HasPresentedDisclosure = true;
                    await App.Database.Save(settingsViewModel).ConfigureAwait(false);
                }

                // Favourite ATM alerts are switched off whenever the user declines on the
                // disclosure page.
                if (!granted && settingsViewModel.FavouriteATMAlerts)
                {
                    settingsViewModel.FavouriteATMAlerts = false;
                    await App.Database.Save(settingsViewModel).ConfigureAwait(false);
                }

                // Popping the disclosure page fires disclosureHandler, which moves on to the
                // tutorial.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await App.Current.NavigationPage.PopAsync().ConfigureAwait(false);
                }).ConfigureAwait(false);
            };

            var disclosurePage = new DisclosurePage(viewModel);
            // Declared as null first so the lambda can refer to itself and unsubscribe.
            EventHandler<NavigationEventArgs> disclosureHandler = null;

            disclosureHandler = async (s, e) =>
            {
                // Popped fires for every page popped from the stack, so other pages are ignored.
                if (e.Page != disclosurePage) return;

                App.Current.NavigationPage.Popped -= disclosureHandler;
                await ShowTutorialView().ConfigureAwait(false);
            };

            App.Current.NavigationPage.Popped += disclosureHandler;
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await App.Current.NavigationPage.PushAsync(disclosurePage, true).ConfigureAwait(false);
            }).ConfigureAwait(false).GetAwaiter();
        }

        async Task ShowTutorialView()
        {
            // A tutorial already seen is not pushed again; only the always-use permission check
            // and the initial search run.
            if (settingsViewModel.HasPresentedTutorial)
            {
                //skipping permissions because we are only showing tutorial again
                await App.CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(false);

                await App.Current.DoInitialSearch().ConfigureAwait(false);

                return;
            }

            Page tutorialPage = null;
            // Screen reader users get a separate tutorial page with its back button disabled;
            // others get one that asks before skipping.
            if (App.IsScreenReaderEnabled)
            {
                tutorialPage = new AccessibleTutorialPage() { AllowBackButton = false };
            }
            else
            {
                tutorialPage = new TutorialPage() { AskBeforeSkipping = true };
            }

            EventHandler<NavigationEventArgs> tutorialHandler = null;
            // HasPresentedTutorial is set only once the tutorial page is popped, so leaving the
            // app mid-tutorial means it is shown again next time.
            tutorialHandler = async (s, e) =>
            {
                if (e.Page != tutorialPage) return;

                App.Current.NavigationPage.Popped -= tutorialHandler;
                settingsViewModel.HasPresentedTutorial = true;
                await App.Database.Save(settingsViewModel).ConfigureAwait(false);

                await App.CheckLocationAlwaysUsePermissionSilently().ConfigureAwait(false);

                await App.Current.DoInitialSearch().ConfigureAwait(false);
            };

            App.Current.NavigationPage.Popped += tutorialHandler;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await App.Current.NavigationPage.PushAsync(tutorialPage, true).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        void MasterPage_IsPresentedChanged(object sender, EventArgs e)
        {
            // Only closing the sidebar triggers the view model change; opening it does nothing
            // here.
            if (IsPresented == false)
            {
                advancedSearchViewModel.TriggerViewModelChanged();
            }
        }

        public async Task DoInitialSearch()
        {
            // Returns without searching while another page, such as the disclosure or tutorial,
            // sits on top of the map.
            if (!(App.Current.NavigationPage.CurrentPage is MapPage)) {
                return;
            }

            await App.Current.MapPage.DoInitialSearch().ConfigureAwait(false);
        }
    }
}
