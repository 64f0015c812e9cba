/*
 * Builds the app's flyout root: it creates the sidebar, the map page and the navigation page
 * around it, and stores each on App.Current. Other pages open or close the sidebar by sending
 * MessagingCenter messages. On first run a tutorial is pushed and the seen flag is saved once that
 * page is popped. Closing the flyout tells the advanced-search view model to publish its changes.
 */
using System;
using System.Threading.Tasks;
using LannoVan.Database;
using LannoVan.ViewModels;
using Xamarin.Forms;

namespace LannoVan
{
	public partial class MasterPage : FlyoutPage
	{
		public static readonly string ShowSidebarName = "ShowSidebarPage";
		public static readonly string HideSidebarName = "HideSidebarPage";

		private readonly AtmAdvancedSearchViewModel advancedSearchViewModel;
		private readonly AtmSettingsViewModel settingsViewModel;

		public MasterPage(AtmAdvancedSearchViewModel advancedSearchViewModel, AtmSettingsViewModel settingsViewModel)
		{
			this.advancedSearchViewModel = advancedSearchViewModel;
			this.settingsViewModel = settingsViewModel;
			this.advancedSearchViewModel.UpdateHashCode();
			InitializeComponent();
			Initialize();
		}

		private void Initialize()
		{
			// Any Page may send these messages to toggle the sidebar without a reference to this
			// page.
			MessagingCenter.Subscribe<Page>(this, ShowSidebarName, senderPage => IsPresented = true);
			MessagingCenter.Subscribe<Page>(this, HideSidebarName, senderPage => IsPresented = false);

			App.Current.MasterPage = this;
			Flyout = App.Current.SidebarPage = new SidebarPage(advancedSearchViewModel, settingsViewModel);
			App.Current.MapPage = new MapPage(advancedSearchViewModel, settingsViewModel);
			Detail = App.Current.NavigationPage = new NavigationPage(App.Current.MapPage);

			if (!settingsViewModel.HasPresentedTutorial)
			{
				Page page;
				if (App.IsScreenReaderEnabled)
				{
					page = new AccessibleTutorialPage { AllowBackButton = false };
				}
				else
				{
					page = new TutorialPage { AskBeforeSkipping = true };
				}

				// Declared before assignment so the lambda can unsubscribe itself.
				EventHandler<NavigationEventArgs> tutorialHandler = null;
				tutorialHandler = async (s, e) =>
				{
					// Popped fires for every page; only the tutorial's own pop marks it as seen.
					if (e.Page != page)
					{
						return;
					}
					App.Current.NavigationPage.Popped -= tutorialHandler;
					// Persisting the flag keeps the tutorial from being shown on later launches.
					settingsViewModel.HasPresentedTutorial = true;
					await DatabaseExtensions.Save(App.Database, settingsViewModel);
				};

				App.Current.NavigationPage.Popped += tutorialHandler;
				App.Current.NavigationPage.PushAsync(page, true);
			}

			IsPresentedChanged += MasterPage_IsPresentedChanged;
		}

		private void MasterPage_IsPresentedChanged(object sender, EventArgs e)
		{
			// Sidebar edits are pushed only when the flyout closes, not on each change.
			if (!IsPresented)
			{
				advancedSearchViewModel.TriggerViewModelChanged();
			}
		}

		public async Task DoInitialSearch()
		{
			// Skips the search when another page sits above the map.
			if (!(App.Current.NavigationPage.CurrentPage is MapPage))
			{
				return;
			}
			await App.Current.MapPage.DoInitialSearch();
		}
	}
}
