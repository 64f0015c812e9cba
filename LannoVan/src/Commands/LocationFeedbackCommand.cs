/*
 * Sends the user to a feedback form for a tapped location. ATM feedback opens inside the app as a
 * pushed web page, while Post Office feedback is handed to the system launcher; other location
 * types do nothing. A tap while a web page is already on top of the navigation stack is ignored,
 * so repeated taps cannot stack feedback pages.
 */
using LannoVan.Api.Entities;
using LannoVan.Utilities;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LannoVan.Commands
{
    public class LocationFeedbackCommand : CommandBase<LocationBase>
    {
        public override event EventHandler CanExecuteChanged;

        protected override bool CanExecuteCore(LocationBase location)
        {
            return true;
        }

        protected override async void ExecuteCore(LocationBase location)
        {
            if (App.Current.NavigationPage.Navigation.NavigationStack.LastOrDefault() is WebPage)
            {
                return;
            }
            switch (location)
            {
                case Atm atm:
                    {
                        var url = new Uri($"https://www.atmnetwork.example/apps-feedback-page?AtmId={atm.Id}");
                        // Resumes on the UI thread, where the page is built and pushed.
                        if (await Launcher.CanOpenAsync(url))
                        {
                            // The launcher check only gates the page. The address itself is loaded
                            // by the page's WebView rather than opened externally.
                            var page = new WebPage
                            {
                                Title = "Feedback",
                                WebView = { Source = url }
                            };
                            // The side menu is closed and its swipe gesture disabled before the
                            // feedback page is pushed, so the menu does not sit over it.
                            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
                            await App.Current.NavigationPage.PushAsync(page, true).ConfigureAwait(false);
                        }
                        break;
                    }
                case PostOffice postOffice:
                    {
                        var postOfficeUri = PostOfficeUriBuilder.GetFeedback(postOffice);
                        if (await Launcher.CanOpenAsync(postOfficeUri).ConfigureAwait(false))
                        {
                            await Launcher.OpenAsync(postOfficeUri).ConfigureAwait(false);
                        }
                        break;
                    }
            }
        }
    }
}
