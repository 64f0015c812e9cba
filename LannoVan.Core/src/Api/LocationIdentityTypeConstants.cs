/*
 * Names the Type strings that LocationEntityConverter switches on; the two must change together,
 * or locations of the changed type fail to deserialize.
 */
namespace LannoVan.Core.Api
{
    public static class LocationIdentityTypeConstants
    {
        public const string Atm = "ATM";
        public const string CashBack = "ATM_CT";
        public const string PostOffice = "Post Office";
        public const string BankingHubs = "Banking Hub";
        public const string JalmelioCashbackPoint = "Jalmelio Cashback Point";
    }
}
