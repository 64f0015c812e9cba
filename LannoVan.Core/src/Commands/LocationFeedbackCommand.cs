/*
 * Sends the user to a feedback form for the selected location, choosing the route by the
 * location's concrete type. ATMs get an in-app web page pushed onto the app's navigation stack,
 * pointing at the test or production site. Post offices and banking hubs get a URI from their
 * builder, opened outside the app. Each launch runs on the main thread and is not awaited. Any
 * other location type, or null, falls through the switch and does nothing.
 */
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Constants;
using LannoVan.Core.Utilities;
using System;
using System.Linq;
using Xamarin.Essentials;

namespace LannoVan.Core.Commands
{
    public class LocationFeedbackCommand : CommandBase<LocationBase>
    {
        /// <inheritdoc/>
        public override event EventHandler CanExecuteChanged;

        public LocationFeedbackCommand() {}

        /// <inheritdoc/>
        protected override bool CanExecuteCore(LocationBase location)
        {
            return true;
        }

        /// <inheritdoc/>
        protected override void ExecuteCore(LocationBase location)
        {
            // Returning when a WebPage is already on top stops repeated taps from stacking
            // feedback pages.
            if (App.Current.NavigationPage.Navigation.NavigationStack.LastOrDefault() is WebPage) { return; }

            switch (location)
            {
                case Atm atm:
                    // For an ATM with Id 42 the path is
                    // "/mobile-application/apps-feedback-page?AtmId=42", appended to the chosen
                    // site root.
                    var atmPath = "/mobile-application/apps-feedback-page?AtmId=" + atm.Id;
                    var atmWebsiteUrl = App.IsInternalTestEnvironment
                        ? new Uri(LinkConstants.Urls.Website.TestSite + atmPath)
                        : new Uri(LinkConstants.Urls.Website.ProdSite + atmPath);

                    MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // When the URL cannot be opened, nothing is shown. The check resumes on
                        // the main thread, where the page is built and pushed.
                        if (await Launcher.CanOpenAsync(atmWebsiteUrl))
                        {
                            var atmPage = new WebPage { Title = "Feedback", WebView = { Source = atmWebsiteUrl } };
                            // Both flags are cleared together, so the side menu closes and cannot
                            // be swiped open over the feedback page.
                            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
                            await App.Current.NavigationPage.PushAsync(atmPage).ConfigureAwait(false);
                        }

                    }).ConfigureAwait(false).GetAwaiter();
                break;

                case PostOffice postOffice:
                    var postOfficeUri = PostOfficeUriBuilder.GetFeedback(postOffice);
                    MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // These URIs are opened by the system launcher, not in an in-app WebView,
                        // and are skipped if nothing can open them.
                        if (await Launcher.CanOpenAsync(postOfficeUri).ConfigureAwait(false))
                        {
                            await Launcher.OpenAsync(postOfficeUri).ConfigureAwait(false);
                        }
                    }).ConfigureAwait(false).GetAwaiter();
                break;

                case BankingHubs bankingHub:
                    var bankingHubUri = BankingHubsUriBuilder.GetFeedback(bankingHub);
                    MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        if (await Launcher.CanOpenAsync(bankingHubUri).ConfigureAwait(false))
                        {
                            await Launcher.OpenAsync(bankingHubUri).ConfigureAwait(false);
                        }
                    }).ConfigureAwait(false).GetAwaiter();
                break;
            }
        }
    }
}
