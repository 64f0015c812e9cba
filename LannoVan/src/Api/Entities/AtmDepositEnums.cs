/*
 * Deposit enums. Denomination values are the character codes of their letters.
 */
using LannoVan.Api.Entities;

namespace LannoVan.Api.Entities
{
	public enum AtmDepositCapability
	{
		Unknown = 0,
		DepositCapable = 1
	}

	public enum AtmDepositDenomination
	{
		Unknown = 'U',
		NotesOnly = 'N',
		CoinsOnly = 'C',
		NotesAndCoins = 'M'
	}
}
