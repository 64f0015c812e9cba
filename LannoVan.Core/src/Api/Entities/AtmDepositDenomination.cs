/*
 * Defines deposit denominations whose enum values are the API letters themselves, plus a parser
 * that turns those letters back into the enum.
 */
namespace LannoVan.Core.Api.Entities
{
    public enum AtmDepositDenomination
    {
        /// <summary>
        /// Each value is its API letter, so casting NotesAndCoins to char gives 'M'.
        /// </summary>
        Unknown = 'U',

        NotesOnly = 'N',

        CoinsOnly = 'C',

        NotesAndCoins = 'M',
    }

    public static class AtmDepositDenominationExtensions
    {
        public static AtmDepositDenomination FromApiRepresentation(char dbValue)
        {
            switch (dbValue)
            {
                case 'N':
                    return AtmDepositDenomination.NotesOnly;
                case 'C':
                    return AtmDepositDenomination.CoinsOnly;
                case 'M':
                    return AtmDepositDenomination.NotesAndCoins;
                default:
                    return AtmDepositDenomination.Unknown;
            }
        }
    }
}
