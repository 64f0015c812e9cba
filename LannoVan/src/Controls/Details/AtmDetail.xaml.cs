/*
 * Shows the ATM detail panel and opens an in-app "cash at the till" explainer page. The heading
 * text wraps whatever generator the base setup left in place, adding an ATM prefix and a close
 * hint. On the web page, links on the site that mention cashback stay in the view. Other links on
 * the site go to the external browser, and links off the site are blocked.
 */
using LannoVan.Constants;
using LannoVan.ViewModels.Details;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Controls.Details
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class AtmDetail : Detail<AtmDetailViewModel>
    {
        public AtmDetail ()
        {
            this.InitializeComponent ();
            Initialize();
        }
                
        protected override void Initialize()
        {
            base.Initialize();
            // The earlier generator is captured before being replaced; calling
            // detailHeadingConcatenator.Text inside the new lambda would call the lambda itself
            // and recurse without end.
            Func<string> atmDetailHeadingBaseTextGenerator = detailHeadingConcatenator.Text;
            detailHeadingConcatenator.Text = () =>
            {
                return $"ATM details for {atmDetailHeadingBaseTextGenerator()}, tap to close";
            };
        }

        protected override Layout<View> Heading => HeadingLayout;

        private async void WhatIsCashbackAtTheTillButton_Tapped(object sender, EventArgs e)
        {
            var path = "/consumers/cashback-at-the-till/";
            var url = new Uri($"https://www.atmnetwork.example{path}");
            if (await Launcher.CanOpenAsync(url).ConfigureAwait(false))
            {
                var page = new WebPage
                {
                    Title = LinkConstants.WhatIsText,
                    WebView = { Source = url }
                };
                page.WebView.Navigating += async (navSender, navE) =>
                {
                    var source = (UrlWebViewSource)((WebView)navSender).Source;

                    // Navigation to the page's own source URL, such as the first load, passes
                    // through untouched.
                    if (navE.Url != source.Url)
                    {
                        // A URL containing neither host string is cancelled outright; on-site URLs
                        // containing "cashback" in any case load in place; other on-site URLs are
                        // cancelled here and opened externally.
                        if (!navE.Url.Contains("atmnetwork.example") && !navE.Url.Contains("previewwebsite"))
                        {
                            navE.Cancel = true;
                        }
                        else if (navE.Url.ToLower().Contains("cashback")) { }
                        else
                        {
                            //open link in browser
                            navE.Cancel = true;
                            if (await Launcher.CanOpenAsync(navE.Url).ConfigureAwait(false))
                            {
                                await Launcher.OpenAsync(navE.Url).ConfigureAwait(false);
                            }
                        }
                    }
                };
                // The side menu is closed and its swipe disabled before the page is pushed.
                App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
                await App.Current.NavigationPage.PushAsync(page, true).ConfigureAwait(false);
            }
        }
    }
}
