/*
 * Maps the one-character deposit code from the API: 'A' and 'D' both give DepositCapable, and
 * every other character gives Unknown.
 */
namespace LannoVan.Api.Entities
{
  public static class AtmDepositCapabilityExtensions
  {
    public static AtmDepositCapability FromApiRepresentation(char dbValue)
    {
      switch (dbValue)
      {
        case 'A':
        case 'D':
          return AtmDepositCapability.DepositCapable;

        default:
          return AtmDepositCapability.Unknown;
      }
    }
  }
}
