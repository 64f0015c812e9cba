/*
 * Shows the website in a WebView, choosing the test or production address from
 * App.IsInternalTestEnvironment. LoadingVisible starts true and is cleared when a navigation ends.
 * A successful load shows the WebView, while a timeout or failure asks the user to retry the same
 * URL or leave the page. The back button first steps back through the web history and only then
 * leaves the page.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using LannoVan.Core.Constants;
using Xamarin.Essentials;
using System.Runtime.CompilerServices;

namespace LannoVan.Core {
	public partial class WebPage : ContentPage {
        public WebPage () {
            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent ();
            // The async handler is wrapped in a lambda because Navigated expects a void-returning
            // delegate.
            WebView.Navigated += async (s, e) => await WebView_Navigated(s, e).ConfigureAwait(false);
            WebView.ReloadRequested += WebView_ReloadRequested;
            // The page is its own binding context, so XAML bindings can read LoadingVisible and
            // WebView.
            BindingContext = this;

            WebView.Source = App.IsInternalTestEnvironment
                ? LinkConstants.Urls.Website.TestSite
                : LinkConstants.Urls.Website.ProdSite;
        }

        private void WebView_ReloadRequested(object sender, EventArgs e)
        {
            // Hides the WebView and shows the loader until the next Navigated event.
            LoadingVisible = true;
            WebView.IsVisible = false;
        }

		public WebView WebView { 
			get { return webView; }
			set {
                webView = value;
                OnPropertyChanged(nameof(WebView));
            }
		}

        /// <summary>
        /// Starts true so the loader shows before the first navigation completes.
        /// </summary>
        private bool loadingVisible = true;
        public bool LoadingVisible {
            get { return loadingVisible; }
            set
            {
                loadingVisible = value;
                OnPropertyChanged(nameof(LoadingVisible));
            }
        }

        private async Task WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            LoadingVisible = false;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (e.Result == WebNavigationResult.Success)
                {
                    WebView.IsVisible = true;
                }
                else
                {
                    WebView.IsVisible = false;

                    // Results other than Timeout and Failure leave retry false, so the page is
                    // popped without a prompt.
                    bool retry = false;

                    switch (e.Result)
                    {
                        case WebNavigationResult.Timeout:
                            retry = await DisplayAlert("Page failed to load", "The connection timed out while trying to load the page.", "Try again", "Back").ConfigureAwait(false);
                            break;
                        case WebNavigationResult.Failure:
                            retry = await DisplayAlert("Page failed to load", "Please make sure that you have a working internet connection.", "Try again", "Back").ConfigureAwait(false);
                            break;
                    }

					// Read before leaving or reloading; assigning the same URL back as Source
					// starts a new load.
					var url = (WebView.Source as UrlWebViewSource).Url;

                    if (!retry)
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await App.Current.NavigationPage.Navigation.PopAsync().ConfigureAwait(false);
                        }).ConfigureAwait(false);
                    }
                    else
                    {
                        LoadingVisible = true;
                        WebView.Source = url;
                    }

                }
            }).ConfigureAwait(false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Closes the side menu and turns off its swipe gesture while this page is shown.
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
            NavigationPage.SetHasNavigationBar(this, true);
        }

        /// <summary>
        /// Returning true consumes the back press after a step back in web history; otherwise the
        /// default handling leaves the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (WebView.CanGoBack)
            {
                WebView.GoBack();
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }
    }
}
