/*
 * Maps the one-character denomination code from the API: 'C' gives CoinsOnly, 'M' NotesAndCoins
 * and 'N' NotesOnly. Any other character, compared case-sensitively, gives Unknown.
 */
namespace LannoVan.Api.Entities
{
  public static class AtmDepositDenominationExtensions
  {
    public static AtmDepositDenomination FromApiRepresentation(char dbValue)
    {
      switch (dbValue)
      {
        case 'C':
          return AtmDepositDenomination.CoinsOnly;

        case 'M':
          return AtmDepositDenomination.NotesAndCoins;

        case 'N':
          return AtmDepositDenomination.NotesOnly;

        default:
          return AtmDepositDenomination.Unknown;
      }
    }
  }
}
