/*
 * Holds the table and column names that SQL text is built from, as static readonly strings, with
 * one nested class of column names for four of the tables. The save extensions interpolate the
 * filter, institution and preferences table names into their statements, but they write the column
 * names literally rather than through these nested classes. Because the fields are static readonly
 * and not const, they are read at run time and cannot appear where C# needs a compile-time
 * constant, such as attribute arguments.
 */
namespace LannoVan.Core.Database
{
    /// <summary>
    /// These names are interpolated into SQL text, so changing a value points queries at a
    /// different table than the one existing databases already hold.
    /// </summary>
    public static class DatabaseConstants
    {
        /// <summary>
        /// The filter save updates every row here with no WHERE, so the whole table acts as a
        /// single set of toggles.
        /// </summary>
        public static readonly string FilterTogglesTable = "FilterToggles";
        /// <summary>
        /// No column class exists for this table; the save writes InstitutionName and WillFilter by
        /// name inside its INSERT.
        /// </summary>
        public static readonly string FilterInstitutionsTable = "FilterInstitutions";
        /// <summary>
        /// The settings save sets all six columns listed in UserPreferences, binding them in the
        /// same order they are declared below.
        /// </summary>
        public static readonly string UserPreferencesTable = "UserPreferences";
        public static readonly string FavouriteLocationsTable = "FavouriteLocations";
        public static readonly string FavouriteAtmsTable = "FavouriteAtms";
        public static readonly string FavouritePostOfficesTable = "FavouritePostOffices";
        public static readonly string FavouriteBankingHubsTable = "FavouriteBankingHubs";
        public static readonly string FavouriteJalmelioCashbackPointTable = "FavouriteJalmelioCashbackPoint";

        /// <summary>
        /// The three opening-hours tables have no nested column class here.
        /// </summary>
        public static readonly string PostOfficeOpeningHoursTable = "PostOfficeOpeningHours";
        public static readonly string BankingHubsOpeningHoursTable = "BankingHubsOpeningHours";
        public static readonly string JalmelioCashbackPointOpeningHoursTable = "JalmelioCashbackPointOpeningHours";

        /// <summary>
        /// The value must keep matching the table already present in installed databases.
        /// </summary>
        public static readonly string MigrationsTable = "CashLocatorMigrations";

        /// <summary>
        /// Column names of FilterTogglesTable. The table declares no key column, so Id is SQLite's rowid.
        /// </summary>
        public static class FilterToggles
        {
            public static readonly string Id = "rowid";
            public static readonly string IncludePostOffices = "IncludePostOffices";
            public static readonly string IncludeCashbackAtTheTill = "IncludeCashbackAtTheTill";
            public static readonly string IncludeBankingHubs = "IncludeBankingHubs";
            public static readonly string IncludeJalmelioCashbackPoint = "IncludeJalmelioCashbackPoint";
            public static readonly string DepositNotes = "DepositNotes";
            public static readonly string DepositCoins = "DepositCoins";
            public static readonly string Coins = "Coins";
            public static readonly string FiverNotes = "FiverNotes";
            public static readonly string Notes = "Notes";
            /// <summary>
            /// Currency is the only FilterToggles column besides Id that the filter save leaves out
            /// of its SET list, so saving filters keeps whatever value it already holds.
            /// </summary>
            public static readonly string Currency = "Currency";
            public static readonly string OnlyFreeToUse = "OnlyFreeToUse";
            public static readonly string PinManagement = "PinManagement";
            public static readonly string BalanceEnquiry = "BalanceEnquiry";
            public static readonly string SomeoneToHelp = "SomeoneToHelp";
            public static readonly string Wheelchair = "Wheelchair";
            public static readonly string StepFreeAccess = "StepFreeAccess";
            public static readonly string HearingLoop = "HearingLoop";
            public static readonly string Audio = "Audio";
            /// <summary>
            /// The declaration order of these fields does not matter to the filter save. That
            /// UPDATE names its own columns and sets IncludeAtms fourteenth.
            /// </summary>
            public static readonly string IncludeAtms = "IncludeAtms";
        }

        /// <summary>
        /// Column names of UserPreferencesTable.
        /// </summary>
        public static class UserPreferences
        {
            /// <summary>
            /// These six match the settings save one for one and in the same order.
            /// </summary>
            public static readonly string DistanceUnits = "DistanceUnits";
            public static readonly string FavouriteATMAlerts = "FavouriteATMAlerts";
            public static readonly string UseGoogleMapsOnIos = "UseGoogleMapsOnIos";
            public static readonly string HasPresentedTutorial = "HasPresentedTutorial";
            public static readonly string HasPresentedDisclosure = "HasPresentedDisclosure";
            public static readonly string HasGrantedPermission = "HasGrantedPermission";
        }

        /// <summary>
        /// Column names of FavouriteAtmsTable.
        /// </summary>
        public static class FavouriteAtms
        {
            /// <summary>
            /// Unlike FilterToggles.Id, which names the implicit rowid, this Id is a column of the
            /// table itself.
            /// </summary>
            public static readonly string Id = "Id";
            public static readonly string Latitude = "Latitude";
            public static readonly string Longitude = "Longitude";
            public static readonly string Title = "Title";
            public static readonly string Premises = "Premises";
            public static readonly string Street = "Street";
            public static readonly string Address = "Address";
            public static readonly string County = "County";
            public static readonly string PostCode = "PostCode";
            public static readonly string Town = "Town";
            public static readonly string Country = "Country";
            public static readonly string FiverNotes = "FiverNotes";
            public static readonly string Audio = "Audio";
            public static readonly string DepositCapability = "DepositCapability";
            public static readonly string DepositDenomination = "DepositDenomination";
            public static readonly string DepositForeignCurrencies = "DepositForeignCurrencies";
            public static readonly string PinManagement = "PinManagement";
            public static readonly string Wheelchair = "Wheelchair";
            public static readonly string LastModified = "LastModified";
            public static readonly string LastNotified = "LastNotified";
        }

        /// <summary>
        /// Column names of MigrationsTable.
        /// </summary>
        public static class Migrations
        {
            /// <summary>
            /// Column names of the table named by MigrationsTable, which must keep matching
            /// installed databases just as that table name does.
            /// </summary>
            public static readonly string MigrationName = "MigrationName";
            public static readonly string Version = "Version";
        }
    }
}
