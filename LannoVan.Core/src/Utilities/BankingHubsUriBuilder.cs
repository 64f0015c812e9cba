/*
 * Builds web links for banking hub locations from one base address: a hubs listing page, which can
 * be narrowed to a named hub, and a contact page used for feedback.
 */
using System;
using LannoVan.Core.Api.Entities;

namespace LannoVan.Core.Utilities
{
    public static class BankingHubsUriBuilder
    {
        private static string bankingHubUrl = "https://www.cashaccess.co.uk/";

        /// <summary>
        /// A null, empty or whitespace urlName gives the bare hubs page. Otherwise the name is
        /// added as a path segment with a trailing slash, so "x" gives base + "hubs/x/".
        /// </summary>
        public static Uri GetNetworkBanking(string urlName = "") =>
            new Uri(string.IsNullOrWhiteSpace(urlName) ? bankingHubUrl + "hubs/" : bankingHubUrl + "hubs/" + urlName + "/");

        public static Uri GetFeedback(BankingHubs bankingHub)
        {
            UriBuilder uriBuilder = new UriBuilder(bankingHubUrl + "contact-us");

            return uriBuilder.Uri;
        }
    }
}
