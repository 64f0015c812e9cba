/*
 * Exposes the service addresses the app is currently using as strings for display, reading each
 * from static configuration or URI builders on every access.
 */
using System;
using LannoVan.Core.Constants;
using LannoVan.Core.Api;
using LannoVan.Core.Utilities;
using Xamarin.Forms;

namespace LannoVan.Core.ViewModels
{
    public class TestEnvironmentPageViewModel : BindableObject
    {
        public string ApiAddress => GetAddress(ApiClient.ApiUri);

        public string AboutAddress => SidebarPage.AboutLinkUrl;

        public string AdviceAddress => SidebarPage.AdviceUrl;

        public string AtmFeedbackAddress => GetAtmFeedbackBaseAddress();

        public string PostOfficeAddress => PostOfficeUriBuilder.GetNetworkBanking().ToString() ?? "";

        public string BankingHubsAddress => BankingHubsUriBuilder.GetNetworkBanking("").ToString();

        static string GetAddress(Uri uri)
        { 
            // Only the host name is returned, without scheme, port or path.
            return uri.Host;
        }

        static string GetAtmFeedbackBaseAddress() 
        {
            string additionalUri = "/mobile-application/apps-feedback-page?AtmId=";

            // Picks the test site inside the internal test environment and the production site
            // otherwise; the result ends with an empty AtmId query value.
            Uri url = App.IsInternalTestEnvironment ? new Uri(LinkConstants.Urls.Website.TestSite + additionalUri) : new Uri(LinkConstants.Urls.Website.ProdSite + additionalUri);
            return url.ToString();
        }
    }
}
