/*
 * Holds hex colour strings in #rrggbb form as settable static fields, grouped by charge type and
 * link styling.
 */
namespace LannoVan.Core.Constants
{
    public static class HexColourConstants
    {
        public static string PayToUseCT = "#007bff";
        public static string PayToUseAtm = "#800080";
        public static string FreeToUseCT = "#ff7f2a";
        public static string FreeToUseAtm = "#2cbe52";
        public static string LinkBlue = "#1976D2";
    }
}
