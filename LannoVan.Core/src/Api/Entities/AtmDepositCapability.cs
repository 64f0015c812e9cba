/*
 * Turns a one-character API code into a deposit-capability enum value, with Unknown as the
 * fallback for any code it does not recognise.
 */
namespace LannoVan.Core.Api.Entities
{
    public enum AtmDepositCapability
    {
        Unknown = 0,

        DepositCapable = 1,

        WithdrawDepositCapable = 2,
    }

    public static class AtmDepositCapabilityExtensions
    {
        /// <summary>
        /// Matching is case-sensitive, so 'd' gives Unknown; only 'D' and 'A' map to anything other
        /// than Unknown.
        /// </summary>
        public static AtmDepositCapability FromApiRepresentation(char dbValue)
        {
            switch (dbValue)
            {
                case 'D':
                    return AtmDepositCapability.DepositCapable;
                case 'A':
                    return AtmDepositCapability.WithdrawDepositCapable;
                case ' ':
                case 'U':
                default:
                    return AtmDepositCapability.Unknown;
            }
        }
    }
}
