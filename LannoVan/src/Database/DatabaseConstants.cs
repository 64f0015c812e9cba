/*
 * Central table names for the local database, kept in one place so queries and table creation use
 * identical strings. Changing a value points the code at a differently named table.
 */
namespace LannoVan.Database
{
    public static class DatabaseConstants
    {
        public static readonly string FilterTogglesTable = "FilterToggles";

        public static readonly string FilterInstitutionsTable = "FilterInstitutions";

        public static readonly string UserPreferencesTable = "UserPreferences";

        public static readonly string FavouriteLocationsTable = "FavouriteLocations";

        public static readonly string FavouriteAtmsTable = "FavouriteAtms";

        public static readonly string FavouritePostOfficesTable = "FavouritePostOffices";
        public static readonly string PostOfficeOpeningHoursTable = "PostOfficeOpeningHours";
    }
}
