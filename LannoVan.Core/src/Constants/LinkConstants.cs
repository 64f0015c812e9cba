/*
 * Holds the app's user-facing text and the website and API base URLs as static strings. Several
 * strings are built from others when the type initialises, so they depend on declaration order.
 * WhatIsText is a format template that callers fill with string.Format. The nested classes group
 * dialog text and the dev, test and prod base URLs.
 */
using System;

namespace LannoVan.Core.Constants
{
    public static class LinkConstants
    {
        public static string CashAtTheTill = "Cash at the till";
        public static string CashbackPoint = "Jalmelio cashback point";
        /// <summary>
        /// Adds "s" to the singular, giving "Jalmelio cashback points".
        /// </summary>
        public static string CashbackPoints = CashbackPoint + "s";
        /// <summary>
        /// This must stay above the fields that read it, since static initialisers run in textual
        /// order and a field read before its own initialiser is still null.
        /// </summary>
        public static string BankingHubs = $"Banking Hubs";
        public static string BankingHubsButtonText = $"Find out more about {BankingHubs}";

        /// <summary>
        /// The {0} placeholder is filled by string.Format; AtmDetail passes the lowercased
        /// CashAtTheTill, giving "What is cash at the till?".
        /// </summary>
        public static string WhatIsText = "What is {0}?";

        public static string ServiceAlertText = $"Show alerts when near your favourite cash access location for withdrawals or deposits.";
        /// <summary>
        /// Replace turns "Banking Hubs" into "Banking Hub" for the singular phrase "nearest Banking
        /// Hub service".
        /// </summary>
        public static string FindTutorialText = $"Find your nearest {BankingHubs.Replace("Hubs", "Hub")} service where you may be able to withdraw cash from your bank account.";

        /// <summary>
        /// ToLower makes the text read "display cash at the till or Banking Hubs", so the constant
        /// can be used here mid-sentence.
        /// </summary>
        public static string TutorialPageTwoText = $"Use the search preferences to show only cash locations that meet your criteria. Decide whether to display {LinkConstants.CashAtTheTill.ToLower()} or {LinkConstants.BankingHubs} or Deposit notes or Deposit coins.";

        public static string TutorialPageCashServices = $"Map icons show the cash service provided and if a charge may apply.";
        public static string TutorialPageFourText = $"Set favourite ATMs / ATMs with deposit service / Deposit terminals / {LinkConstants.CashAtTheTill.ToLower()} retailers / {LinkConstants.BankingHubs} / Post Offices for alerts when you're nearby.";
        public static string OtherChargesText = "Other charges may apply";

        public static class DisclosureView
        {
            public static string HeadingText = "Use your location";
            public static string Description = "Your location is not required to use this app. However, the Cash Locator app can use your location to show cash location services near you. It would also be possible when the app is not in use to enable 'background tracking' and be notified when you are near one of your favourite cash location sites. This would require the 'always in use' permission.";
            public static string Image = "ob1_simple.png";
        }

        public static class PermissionPrompt
        {
            public static string PromptTitleText = "Use your location";
            public static string AcceptText = "Change Permissions";
            public static string CancelText = "Cancel";
            public static string AlwaysText = "The Northway Cash Locator app collects location data to enable the favourite location alerts feature even when the app is not in use.";
            public static string WhileUsingText = "To change your location permission, please change this in your settings.";
        }

        public static class Urls
        {
            public static class Website
            {
                /// <summary>
                /// Detail.OpenWebView allows in-app navigation only to the domains of these three
                /// sites, and AtmDetail picks TestSite or ProdSite as the base for its paths.
                /// </summary>
                public static string DevSite = "https://website-dev.northway.example";
                public static string TestSite = "https://website-test.northway.example";
                public static string ProdSite = "https://www.northway.example";
            }

            public static class Api
            {
                public static string DevSite = "https://api-dev.northway.example";
                /// <summary>
                /// The environment variable is read once, when Api is first used; if it is set,
                /// TestSite and ProdSite both take its value, while DevSite ignores it.
                /// </summary>
                public static string TestSite = Environment.GetEnvironmentVariable("LANNOVAN_API_URL") ?? "https://api-test.northway.example";
                public static string ProdSite = Environment.GetEnvironmentVariable("LANNOVAN_API_URL") ?? "https://api.northway.example";
            }
        }
    }
}
