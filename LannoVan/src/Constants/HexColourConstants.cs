namespace LannoVan.Constants
{
    /// <summary>
    /// Colour strings for each site kind; they pair by name with the map pin z-index values.
    /// </summary>
    public static class HexColourConstants
    {
        /// <summary>
        /// Darker Blue
        /// </summary>
        public static string PayToUseCT = "#007bff";

        /// <summary>
        /// Purple
        /// </summary>
        public static string PayToUseAtm = "#800080";

        /// <summary>
        /// Orange
        /// </summary>
        public static string FreeToUseCT = "#ff7f2a";

        /// <summary>
        /// Green
        /// </summary>
        public static string FreeToUseAtm = "#2cbe52";
    }
}
