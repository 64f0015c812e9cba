/*
 * Handles taps on sidebar menu items by pushing pages onto the app's navigation stack. The Advice
 * and About handlers each open a WebPage at a fixed URL. They close the side menu, record open and
 * close events, and after the push they hook the web view's Navigating event. Any link whose
 * target is not part of the current source URL is then cancelled in the app and handed to the
 * system launcher. The environment tab opens a test page only in internal test builds, and the
 * tutorial handler picks a screen-reader-friendly or standard tutorial.
 */
using LannoVan.Core.Constants;
using LannoVan.Core.Metrics;
using LannoVan.Core.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core
{
	public partial class SidebarPage : ContentPage
    {
		static bool IsCurrentPageWebPage()
		{
			// Only the top of the stack is checked, so a WebPage lower in the stack does not block
			// a new one.
			return App.Current.NavigationPage.Navigation.NavigationStack.LastOrDefault() is WebPage;
		}

		private async Task AdviceLayout_Tapped(object sender, EventArgs e)
		{
			// Check for web pages open on top. If one is opened do nothing.
			if (IsCurrentPageWebPage())
				return;
			var secondaryPage = new WebPage { Title = "Advice and guidance" };
            secondaryPage.WebView.Source = AdviceUrl;
            // Closes the flyout and stops it being swiped open while the web page is shown.
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
            Events.AdviceGuidance_Opened.Track();
            await App.Current.NavigationPage.PushAsync(secondaryPage).ConfigureAwait(false);
			secondaryPage.WebView.Navigating += async (navSender, navE) =>
			{
				await MainThread.InvokeOnMainThreadAsync(async () =>
				{
					var wView = (WebView)navSender;
					var source = (UrlWebViewSource)wView.Source;
					var navigatingToUrl = navE.Url;
					if (navigatingToUrl.EndsWith("/"))
					{
						navigatingToUrl = navigatingToUrl.Remove(navigatingToUrl.Length - 1, 1);
					}
					if (!source.Url.Contains(navigatingToUrl))
					{
						// The untrimmed URL is what gets launched.
						navigatingToUrl = navE.Url;
						if (navE.Url.Contains("webportal.example"))
						{
							// Swaps the portal host prefix for the production site base before
							// launching.
							navigatingToUrl = navE.Url.Replace("https://webportal.example", LinkConstants.Urls.Website.ProdSite);
						}
						navE.Cancel = true;
						if (await Launcher.CanOpenAsync(navigatingToUrl).ConfigureAwait(false))
						{
							await Launcher.OpenAsync(navigatingToUrl).ConfigureAwait(false);
						}
					}
				}).ConfigureAwait(false);
			};
            // Recorded on every disappearance of this page instance.
            secondaryPage.Disappearing += (s, e2) => Events.AdviceGuidance_Closed.Track();
		}

		private async Task AboutLayout_Tapped(object sender, EventArgs e)
        {
			// Check for web pages open on top. If one is opened do nothing.
			if (IsCurrentPageWebPage())
				return;

			var secondaryPage = new WebPage { Title = "About Fernwick" };
			secondaryPage.WebView.Source = AboutLinkUrl;
			App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
            Events.AboutLink_Opened.Track();
            await App.Current.NavigationPage.PushAsync(secondaryPage).ConfigureAwait(false);

			secondaryPage.WebView.Navigating += async (navSender, navE) =>
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    WebView wView = (WebView)navSender;
                    UrlWebViewSource source = (UrlWebViewSource)wView.Source;
                    var navigatingToUrl = navE.Url;
                    if (navigatingToUrl.EndsWith("/")) {
                        navigatingToUrl = navigatingToUrl.Remove(navigatingToUrl.Length - 1, 1);
                    }
                    // Same in-app versus external rule as the Advice handler.
                    if (!source.Url.Contains(navigatingToUrl))
                    {
                        navigatingToUrl = navE.Url;
                        if (navE.Url.Contains("webportal.example"))
                            navigatingToUrl = navE.Url.Replace("https://webportal.example", LinkConstants.Urls.Website.ProdSite);
                        navE.Cancel = true;
                        if (await Launcher.CanOpenAsync(navigatingToUrl).ConfigureAwait(false))
                        {
                            await Launcher.OpenAsync(navigatingToUrl).ConfigureAwait(false);
                        }
                    }
                }).ConfigureAwait(false);
            };
			// Recorded on every disappearance of this page instance.
			secondaryPage.Disappearing += (s, e2) => Events.AboutLink_Closed.Track();
		}

		async Task EnvironmentTab_Tapped(object sender, EventArgs e)
		{
			// Does nothing if the test page is already on top or the build is not an internal test
			// environment.
			if (App.Current.NavigationPage.Navigation.NavigationStack.LastOrDefault() is TestEnvironmentPage || !App.IsInternalTestEnvironment) return;

			await App.Current.NavigationPage.PushAsync(new TestEnvironmentPage(testEnvironmentPageViewModel),
			true);
		}

		async Task TutorialLayout_Tapped(object sender, EventArgs e)
		{
            Page relevantPage;
            // Screen reader users get the accessible tutorial with a back button; others get the
            // standard tutorial, which skips without asking.
            if (App.IsScreenReaderEnabled) relevantPage = new AccessibleTutorialPage { AllowBackButton = true };
            else relevantPage = new TutorialPage { AskBeforeSkipping = false };
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
			await App.Current.NavigationPage.PushAsync(relevantPage);
		}
	}
}
