/*
 * Holds const string codes for the search options: service, deposit, withdrawal, location type and
 * accessibility. The codes are digits counting up from "0" within each group. The same digit means
 * different things in different groups, so a code only has meaning together with its group.
 * Because the values are const, callers compile them in, and changing one needs those callers
 * rebuilt.
 */
namespace LannoVan.Core.Constants
{
    /// <summary>
    /// The outer class holds no members of its own, only the nested static groups of codes.
    /// </summary>
    public class SiteConstants
    {
        public static class CashLocatorConstants
        {
            public static class SearchRequest
            {
                public static class Service
                {
                    public const string FreeToUse = "0";
                    public const string PinManagement = "1";
                    public const string SomeoneToHelp = "2";
                    public const string BalanceEnquiry = "3";
                }

                public static class Deposit
                {
                    /// <summary>
                    /// "0" here and "0" under Withdraw are both Notes, but in CashLocation the same
                    /// "0" stands for Atms.
                    /// </summary>
                    public const string Notes = "0";
                    public const string Coins = "1";
                }

                public static class Withdraw
                {
                    public const string Notes = "0";
                    public const string Fivers = "1";
                    public const string Coins = "2";
                    public const string Currency = "3";
                }

                /// <summary>
                /// These codes run from "0" to "4", one for each location type named below.
                /// </summary>
                public static class CashLocation
                {
                    public const string Atms = "0";
                    public const string PostOffice = "1";
                    public const string CashAtTheTill = "2";
                    public const string BankingHubs = "3";
                    public const string Jalmelio = "4";
                }

                public static class Accessibility
                {
                    public const string WheelChairAccess = "0";
                    public const string StepFreeAccess = "1";
                    public const string HearingLoop = "2";
                    public const string AudioAssistance = "3";
                }
            }
        }
    }
}
