/*
 * Fixed string codes for three location identity types: Atm, CashBack and PostOffice.
 */
using Newtonsoft.Json;

namespace LannoVan.Api
{
	public static class LocationIdentityTypeConstants
	{
		public const string Atm = "ATM";
		public const string CashBack = "ATM_CT";
		public const string PostOffice = "Post Office";
	}
}
