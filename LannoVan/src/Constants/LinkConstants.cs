/*
 * Shared display texts built around the cash-at-the-till service name, which appears lowercased
 * inside each sentence.
 */
namespace LannoVan.Constants
{
    public static class LinkConstants
    {
        /// <summary>
        /// Static initializers run in textual order, so this field must stay first. The others read
        /// it once at type load and would throw on null if it came later.
        /// </summary>
        public static string CashAtTheTill = "Cash at the till";
        public static string WhatIsText = $"What is {CashAtTheTill.ToLower()}?";
        public static string ServiceAlertText = $"Show alerts when near your favourite ATMs, {CashAtTheTill.ToLower()} and Post Offices";
        public static string FindTutorialText = $"Find your nearest {CashAtTheTill.ToLower()} service where you may be able to withdraw cash from your bank account.";
        public static string TutorialPageTwoText = $"Use the menu to show only ATMs that meet your criteria. Decide whether to display {CashAtTheTill.ToLower()} options.";
        public static string TutorialPageFourText = $"Add favourite ATMs / {CashAtTheTill.ToLower()} retailers / Post Offices for alerts when you're nearby.";
    }
}
