namespace LannoVan.Core.Database
{
    /// <summary>
    /// These names are interpolated into SQL text, so changing a value points queries at a
    /// different table than the one existing databases already hold.
    /// </summary>
    public static class DatabaseConstants
    {
        public static readonly string FilterTogglesTable = "FilterToggles";
        public static readonly string FilterInstitutionsTable = "FilterInstitutions";
        public static readonly string UserPreferencesTable = "UserPreferences";
        public static readonly string FavouriteLocationsTable = "FavouriteLocations";
        public static readonly string FavouriteAtmsTable = "FavouriteAtms";
        public static readonly string FavouritePostOfficesTable = "FavouritePostOffices";
        public static readonly string FavouriteBankingHubsTable = "FavouriteBankingHubs";
        public static readonly string FavouriteJalmelioCashbackPointTable = "FavouriteJalmelioCashbackPoint";

        public static readonly string PostOfficeOpeningHoursTable = "PostOfficeOpeningHours";
        public static readonly string BankingHubsOpeningHoursTable = "BankingHubsOpeningHours";
        public static readonly string JalmelioCashbackPointOpeningHoursTable = "JalmelioCashbackPointOpeningHours";

        /// <summary>
        /// The value must keep matching the table already present in installed databases.
        /// </summary>
        public static readonly string MigrationsTable = "CashLocatorMigrations";
    }
}
