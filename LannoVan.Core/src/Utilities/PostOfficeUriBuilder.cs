/*
 * Supplies fixed Post Office web links: an everyday banking page for the network link and a
 * contact page returned for feedback.
 */
using System;
using LannoVan.Core.Api.Entities;

namespace LannoVan.Core.Utilities
{
    public static class PostOfficeUriBuilder
    {
        public static Uri GetNetworkBanking() => new Uri("https://www.postoffice.co.uk/everydaybanking");

        public static Uri GetFeedback(PostOffice postOffice)
        {
            UriBuilder uriBuilder = new UriBuilder("https://www.postoffice.co.uk/contact-us");

            return uriBuilder.Uri;
        }
    }
}
