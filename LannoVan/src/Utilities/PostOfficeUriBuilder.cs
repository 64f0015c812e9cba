/*
 * Supplies the fixed Post Office web addresses that the app opens. One is the everyday banking
 * page and the other is the contact page used for feedback.
 */
using System;
using LannoVan.Api.Entities;
using LannoVan.Constants;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LannoVan.Utilities
{
    public static class PostOfficeUriBuilder
    {
        public static Uri GetNetworkBanking() => new Uri($"https://www.postoffice.co.uk/everydaybanking");

        public static Uri GetFeedback(PostOffice postOffice)
        {
            var uriBuilder = new UriBuilder($"https://www.postoffice.co.uk/contact-us");

            return uriBuilder.Uri;
        }
    }
}
