/*
 * Code-behind for a page hosting the web view named webView. The view is shown only after a
 * successful navigation; on timeout or failure it is hidden and the user can retry or go back. The
 * page binds to itself, exposes the view through WebView, disables the master menu while shown,
 * and lets the hardware back button walk web history before leaving.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace LannoVan
{
    public partial class WebPage : ContentPage
    {
        public WebPage()
        {
            NavigationPage.SetBackButtonTitle(this, "Back");

            InitializeComponent();

            webView.Navigated += WebView_Navigated;

            BindingContext = this;
        }

        public WebView WebView { get { return webView; } }

        async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (e.Result != WebNavigationResult.Success)
            {
                webView.IsVisible = false;

                var displayRefresh = false;

                // Any other result, such as Cancel, shows no alert and leaves displayRefresh
                // false, so the page pops.
                switch (e.Result)
                {
                    case WebNavigationResult.Timeout:
                        displayRefresh = await DisplayAlert("Page failed to load", "The connection timed out while trying to load the page.", "Try again", "Back");
                        break;
                    case WebNavigationResult.Failure:
                        displayRefresh = await DisplayAlert("Page failed to load", "Please make sure that you have a working internet connection.", "Try again", "Back");
                        break;
                }

                if (displayRefresh)
                {
                    // Assigning the URL string creates a fresh source through implicit conversion,
                    // which starts a new navigation whose result comes back through this handler.
                    webView.Source = (webView.Source as UrlWebViewSource).Url;
                }
                else
                {
                    await App.Current.NavigationPage.Navigation.PopAsync(true);
                }
            }
            else
            {
                webView.IsVisible = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Closes the flyout and turns off its swipe gesture while this page is shown.
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;

            NavigationPage.SetHasNavigationBar(this, true);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the page stays open while the web view
            // has history.
            if (webView.CanGoBack)
            {
                webView.GoBack();
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }
    }
}
