using LannoVan.Core.Helpers;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LannoVan.Core.Database
{
    /// <summary>
    /// Provides the methods in which the database and its contents can be initialized
    /// </summary>
    public static class DatabaseInitializer
    {
        /// <summary>
        /// Validates the records.
        /// </summary>
        /// <returns>The records.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task ValidateRecords(SQLiteAsyncConnection connection)
        {
            // Check if number of rows exceeds 1 for FilterToggles table
            int filterToggleRowCount = await connection.ExecuteScalarAsync<int>($"SELECT COUNT(1) FROM {DatabaseConstants.FilterTogglesTable}").ConfigureAwait(false);

            // Brings each of the two single-row tables to exactly one row. Two or more rows lose
            // all but one, zero rows gain a default row, and exactly one row is left alone. The
            // migrations check at the end throws if the Migrations table is empty or disagrees
            // with MigrationNames, so calling this before UpdateIfOutdated has recorded migrations
            // fails there.
            if (filterToggleRowCount >= 2)
            {
                DebugHelpers.L($"{nameof(ValidateRecords)}: {DatabaseConstants.FilterTogglesTable} table has {filterToggleRowCount} rows - must only be 1 row in table. Deleting excess rows...");

                // The subquery picks the first count − 1 values of the column named by
                // FilterToggles.Id, so with 3 rows LIMIT 2 marks two of them. When those values
                // are distinct, one row remains. The count is written into the SQL text here; the
                // UserPreferences branch below binds it as a parameter instead.
                await connection.ExecuteAsync($"DELETE FROM {DatabaseConstants.FilterTogglesTable} WHERE {DatabaseConstants.FilterToggles.Id} IN (SELECT {DatabaseConstants.FilterToggles.Id} FROM {DatabaseConstants.FilterTogglesTable} LIMIT {filterToggleRowCount - 1})").ConfigureAwait(false);
            }
            else if (filterToggleRowCount == 0)
            {
                DebugHelpers.L($"ValidateRecords: {DatabaseConstants.FilterTogglesTable} table has no rows - must have 1 row. Creating default row...");

                // DEFAULT VALUES only works because every FilterToggles column the migrations
                // define carries a DEFAULT. It also refills the table after ModifyFilterTable has
                // dropped and recreated it with no rows.
                await connection.ExecuteAsync($"INSERT INTO {DatabaseConstants.FilterTogglesTable} DEFAULT VALUES").ConfigureAwait(false);
            }

            // Check if number of rows exceeds 1 for UserPreferences table
            int userPreferencesRowCount = await connection.ExecuteScalarAsync<int>($"SELECT COUNT(1) FROM {DatabaseConstants.UserPreferencesTable}");

            // Same one-row rule for UserPreferences. DistanceUnits is that table's primary key, so
            // duplicate rows can only differ in that value.
            if (userPreferencesRowCount >= 2)
            {
                DebugHelpers.L($"{nameof(ValidateRecords)}: {DatabaseConstants.UserPreferencesTable} table has {userPreferencesRowCount} rows - must only be 1 row in table. Deleting excess rows...");

                // Removes all but one row. With 4 rows, LIMIT 3 leaves a single row. The rows are
                // picked by rowid in a subquery, since plain SQLite has no DELETE ... LIMIT.
                await connection.ExecuteAsync($"DELETE FROM {DatabaseConstants.UserPreferencesTable} WHERE rowid IN (SELECT rowid FROM {DatabaseConstants.UserPreferencesTable} LIMIT ?)", userPreferencesRowCount - 1).ConfigureAwait(false);
            }
            else if (userPreferencesRowCount == 0)
            {
                DebugHelpers.L($"ValidateRecords: {DatabaseConstants.UserPreferencesTable} table has no rows - must have 1 row. Creating default row...");

                // Names only the first column. The columns added by later migrations fill in from
                // their ADD COLUMN defaults.
                await connection.ExecuteAsync($"INSERT INTO {DatabaseConstants.UserPreferencesTable} ({DatabaseConstants.UserPreferences.DistanceUnits}) VALUES ('Miles')").ConfigureAwait(false);
            }

            // Check if number of rows in migrations table is the same as number of migrations applied
            await ValidateMigrations(connection).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the custom migrations to update the database where required.
        /// </summary>
        /// <returns>The if outdated.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task UpdateIfOutdated(SQLiteAsyncConnection connection)
        {
            // Entry point for upgrades. Reading user_version, creating the Migrations table and
            // every migration step all use this one connection, so a null connection is rejected
            // before any SQL is sent.
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // The two lists are paired by index. With both at 30 entries the check passes; adding
            // an entry to only one list makes every call throw here before the database is
            // touched.
            if (MigrationNames.Count != MigrationActions.Count())
            {
                throw new ArgumentOutOfRangeException($"{nameof(UpdateIfOutdated)}: Migration names and actions don't match!");
            }

            // user_version is SQLite's application-owned integer in the file header, and a new
            // database reads 0. Here it counts how many MigrationActions entries have already been
            // applied, so it doubles as the index of the next step to run.
            int databaseVersion = await connection.ExecuteScalarAsync<int>("PRAGMA user_version").ConfigureAwait(false);
            DebugHelpers.L($"{nameof(UpdateIfOutdated)}: Database version is {databaseVersion}");

            // A version above 30 means the file records more applied steps than this list holds.
            // No downgrade path exists here, so the call stops with an exception instead of
            // running anything.
            if (databaseVersion > MigrationActions.Count())
            {
                throw new ArgumentOutOfRangeException($"{nameof(UpdateIfOutdated)}: more migrations applied than present, are you missing some?");
            }

            // With 30 actions, any version below 30, zero included, reaches this call, and the
            // call creates the Migrations table only if it is missing. It has to come before the
            // loop, because each step in the loop queries that table before running.
            if (databaseVersion == 0 || databaseVersion < MigrationActions.Count())
            {
                await CreateMigrationsTable(connection).ConfigureAwait(false);
            }

            // Starts at the stored version. On a fresh database, index 0 (CreateInitialSchema) is
            // considered first; at version 27, only indexes 27 to 29 are considered. Nothing runs
            // when the version already equals 30.
            for (int version = databaseVersion; version < MigrationActions.Count(); version++)
            {
                try
                {
                    // The name is looked up by the same index as the action, which is why both
                    // lists must stay aligned.
                    string migrationName = MigrationNames[version];

                    // Spacer and quick-start names repeat in MigrationNames, but MigrationName is
                    // the Migrations table's primary key. A three-digit version suffix from the
                    // "0##" format keeps the rows apart: index 12 becomes
                    // SpacerToIncreaseMigrationVersion_012, and index 21 becomes
                    // SpacerToIncreaseMigrationVersion_021.
                    if (migrationName.Equals("SpacerToIncreaseMigrationVersion"))
                    {
                        migrationName = $"{migrationName}_{version:0##}";
                    }
                    else if (migrationName.Equals("SetQuickStartToShowAfterUpdate"))
                    {
                        // Indexes 13 and 29 both hold this name, so they are stored as
                        // SetQuickStartToShowAfterUpdate_013 and
                        // SetQuickStartToShowAfterUpdate_029.
                        migrationName = $"{migrationName}_{version:0##}";
                    }

                    // Looks for this name together with version index + 1. When that row exists,
                    // the action is skipped and user_version is not changed in this pass of the
                    // loop.
                    bool isMigrationApplied = await CheckIfMigrationPresentInTable(connection, migrationName, version);

                    if (!isMigrationApplied)
                    {
                        DebugHelpers.L($"{nameof(UpdateIfOutdated)}: Beginning database migration from V{version} to V{version + 1}");
                        // Actions are awaited one at a time in index order, since later steps
                        // alter or rebuild tables that earlier steps created.
                        bool success = await MigrationActions[version](connection).ConfigureAwait(false);
                        // Every action shown either throws or returns true. This branch therefore
                        // only matters for an action that reports failure without an exception;
                        // the exception raised here is then wrapped by the catch below like any
                        // other.
                        if (!success)
                        {
                            throw new Exception($"{nameof(UpdateIfOutdated)}: Unknown migration error, migration function did not throw exception for {migrationName}");
                        }

                        // Recording happens only after the action has succeeded. A thrown or false
                        // action leaves no Migrations row and no version change, so the same index
                        // is attempted again on the next call.
                        await AddMigrationToMigrationTable(connection, migrationName, version).ConfigureAwait(false);
                        DebugHelpers.L($"{nameof(UpdateIfOutdated)}: Completed database migration from V{version} to V{version + 1}");

                        // Raised once per applied step rather than once at the end, so a failure
                        // part way keeps the steps already done. For example, starting at 3 and
                        // failing at index 5 leaves the version at 5.
                        await connection.ExecuteAsync($"PRAGMA user_version = {version + 1}").ConfigureAwait(false);
                    }
                }
                catch (Exception migrationException)
                {
                    // Wraps any failure, including the false-result exception above, in a message
                    // naming the two versions, and keeps the cause as InnerException. The loop
                    // stops at the first failure, so later steps do not run.
                    throw new Exception($"{nameof(UpdateIfOutdated)}: Database migration from V{version} to V{version + 1} failed", migrationException);
                }
            }
        }

        /// <summary>
        /// Create initial schema in the database
        /// </summary>
        /// <returns>The initial schema.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> CreateInitialSchema(SQLiteAsyncConnection connection)
        {
            // All statements run in one sqlite-net transaction, so an exception rolls back the
            // drops, creates and inserts together. Dropping first lets this run on a file that
            // already holds these tables, at the cost of their rows.
            await connection.RunInTransactionAsync(c =>
            {
                c.Execute($"DROP TABLE IF EXISTS {DatabaseConstants.FilterTogglesTable}");
                c.Execute($"DROP TABLE IF EXISTS {DatabaseConstants.FilterInstitutionsTable}");
                c.Execute($"DROP TABLE IF EXISTS {DatabaseConstants.UserPreferencesTable}");
                c.Execute($"DROP TABLE IF EXISTS {DatabaseConstants.FavouriteAtmsTable}");

                // The first filter layout has six 0/1 columns, each with a default, so the DEFAULT
                // VALUES insert below can fill its row without naming any column.
                c.Execute($@"
            CREATE TABLE {DatabaseConstants.FilterTogglesTable} (
                Mobile BOOLEAN NOT NULL DEFAULT 0 CHECK (Mobile IN (0,1)),
                FiverNotes BOOLEAN NOT NULL DEFAULT 0 CHECK (FiverNotes IN (0,1)),
                Audio BOOLEAN NOT NULL DEFAULT 0 CHECK (Audio IN (0,1)),
                PinManagement BOOLEAN NOT NULL DEFAULT 0 CHECK (PinManagement IN (0,1)),
                Wheelchair BOOLEAN NOT NULL DEFAULT 0 CHECK (Wheelchair IN (0,1)),
                OnlyFreeToUse BOOLEAN NOT NULL DEFAULT 0 CHECK (OnlyFreeToUse IN (0,1))
            )");

// One row per institution, since InstitutionName is the primary key; inserting an existing name
// fails. WillFilter defaults to 0.
c.Execute($@"
            CREATE TABLE {DatabaseConstants.FilterInstitutionsTable} (
                InstitutionName TEXT NOT NULL PRIMARY KEY,
                WillFilter BOOLEAN NOT NULL DEFAULT 0 CHECK (WillFilter IN (0,1))
            )");

            // The first favourites layout, using the AtmId and Longtitude spellings that
            // CorrectAtmsTableColumns later copies into Id and Longitude. The CHECKs reject
            // latitudes outside -90..90 and longitudes outside -180..180. LastNotified defaults to
            // 0, while LastModified must be supplied.
            c.Execute($@"
            CREATE TABLE {DatabaseConstants.FavouriteAtmsTable} (
                AtmId TEXT NOT NULL PRIMARY KEY,
                Latitude DOUBLE NOT NULL CHECK (Latitude BETWEEN -90 AND 90),
                Longtitude DOUBLE NOT NULL CHECK(Longtitude BETWEEN -180 AND 180),
                Title TEXT NOT NULL,
                Premises TEXT NOT NULL,
                Street TEXT NOT NULL,
                Address TEXT NOT NULL,
                County TEXT NOT NULL,
                PostCode TEXT NOT NULL,
                Town TEXT NOT NULL,
                Country TEXT NOT NULL,
                Charge INTEGER NOT NULL,
                Mobile BOOLEAN NOT NULL CHECK (Mobile IN (0,1)),
                FiverNotes BOOLEAN NOT NULL CHECK (FiverNotes IN (0,1)),
                Audio BOOLEAN NOT NULL CHECK (Audio IN (0,1)),
                DepositCapability INTEGER NOT NULL,
                DepositDenomination INTEGER NOT NULL,
                DepositForeignCurrencies BOOLEAN NOT NULL CHECK (DepositForeignCurrencies IN (0,1)),
                PinManagement BOOLEAN NOT NULL CHECK (PinManagement IN (0,1)),
                Wheelchair BOOLEAN NOT NULL CHECK (Wheelchair IN (0,1)),
                LastModified DATETIME NOT NULL,
                LastNotified DATETIME NOT NULL DEFAULT 0
            )");

            // DistanceUnits is both the only column and the primary key; later ALTER TABLE steps
            // append every other preference column.
            c.Execute($@"
            CREATE TABLE {DatabaseConstants.UserPreferencesTable} (
                {DatabaseConstants.UserPreferences.DistanceUnits} TEXT NOT NULL PRIMARY KEY
            )");

            // Defaults
            c.Execute($"INSERT INTO {DatabaseConstants.FilterTogglesTable} DEFAULT VALUES");
                // Seeds one row in each single-row table, which is the state ValidateRecords later
                // enforces; 'Miles' is also the value ValidateRecords inserts when the table is
                // empty.
                c.Execute($"INSERT INTO {DatabaseConstants.UserPreferencesTable} VALUES ('Miles')");
            }).ConfigureAwait(false);

            // Reached only after the transaction has committed; a failure inside it surfaces as an
            // exception rather than as false.
            return true;
        }

        /// <summary>
        /// Adds the geofence column in preferences for migration 1.
        /// </summary>
        /// <returns>The geofence column in preferences.</returns>
        /// <param name="connection">Sqlite connection.</param>
        public static async Task<bool> CreateGeofenceColumnInPreferences(SQLiteAsyncConnection connection)
        {
            // SQLite requires a non-null DEFAULT when an added column is NOT NULL. DEFAULT 1 fills
            // the existing preferences row with 1, which the CHECK allows.
            await connection.ExecuteAsync($@"ALTER TABLE {DatabaseConstants.UserPreferencesTable} ADD COLUMN {DatabaseConstants.UserPreferences.FavouriteATMAlerts}
            INTEGER NOT NULL CHECK ({DatabaseConstants.UserPreferences.FavouriteATMAlerts} IN (0,1)) DEFAULT 1").ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Adds the maps column in preferences for migration 2.
        /// </summary>
        /// <returns>The maps column in preferences.</returns>
        /// <param name="connection">Sqlite connection.</param>
        public static async Task<bool> CreateGoogleMapColumnInPreferences(SQLiteAsyncConnection connection)
        {
            // SQLite reads the keyword false as 0, so the existing row gets 0 and passes the IN
            // (0,1) check.
            await connection.ExecuteAsync($@"ALTER TABLE {DatabaseConstants.UserPreferencesTable} ADD COLUMN {DatabaseConstants.UserPreferences.UseGoogleMapsOnIos}
            BOOLEAN NOT NULL CHECK ({DatabaseConstants.UserPreferences.UseGoogleMapsOnIos} IN (0,1)) DEFAULT false").ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Adds the column to store whether the tutorial has been presented in the states table for migration 3.
        /// </summary>
        /// <returns>The tutorial state column in preferences.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> CreateTutorialStateColumnInPreferences(SQLiteAsyncConnection connection)
        {
            // Existing rows start at 0. ClearTutorialStateColumnInPreferences and
            // SetQuickStartToShowAfterUpdate later set this same column back to 0.
            await connection.ExecuteAsync($@"ALTER TABLE {DatabaseConstants.UserPreferencesTable} ADD COLUMN {DatabaseConstants.UserPreferences.HasPresentedTutorial}
            BOOLEAN NOT NULL CHECK ({DatabaseConstants.UserPreferences.HasPresentedTutorial} IN (0,1)) DEFAULT false").ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Recreates the atms table with the correct fix for the naming of the Id and Longitude columns for migration 4
        /// </summary>
        /// <returns>Atms table.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> CorrectAtmsTableColumns(SQLiteAsyncConnection connection)
        {
            // The table is rebuilt to change column names in four steps: rename the old table
            // aside, create the new layout, copy the rows, then drop the renamed table. One
            // transaction wraps all four, so a failing step leaves FavouriteAtms under its old
            // name and layout.
            await connection.RunInTransactionAsync(c =>
            {
                // Temp_Atms is a fixed name shared with the later ATM rebuilds. Each rebuild drops
                // it at the end, which frees the name for the next one.
                c.Execute($"ALTER TABLE {DatabaseConstants.FavouriteAtmsTable} RENAME TO Temp_Atms");

// Same columns as before, except that AtmId becomes Id and Longtitude becomes Longitude.
c.Execute($@"
                CREATE TABLE {DatabaseConstants.FavouriteAtmsTable} (
                    Id TEXT NOT NULL PRIMARY KEY,
                    Latitude DOUBLE NOT NULL CHECK (Latitude BETWEEN -90 AND 90),
                    Longitude DOUBLE NOT NULL CHECK (Longitude BETWEEN -180 AND 180),
                    Title TEXT NOT NULL,
                    Premises TEXT NOT NULL,
                    Street TEXT NOT NULL,
                    Address TEXT NOT NULL,
                    County TEXT NOT NULL,
                    PostCode TEXT NOT NULL,
                    Town TEXT NOT NULL,
                    Country TEXT NOT NULL,
                    Charge INTEGER NOT NULL,
                    Mobile BOOLEAN NOT NULL CHECK (Mobile IN (0,1)),
                    FiverNotes BOOLEAN NOT NULL CHECK (FiverNotes IN (0,1)),
                    Audio BOOLEAN NOT NULL CHECK (Audio IN (0,1)),
                    DepositCapability INTEGER NOT NULL,
                    DepositDenomination INTEGER NOT NULL,
                    DepositForeignCurrencies BOOLEAN NOT NULL CHECK (DepositForeignCurrencies IN (0,1)),
                    PinManagement BOOLEAN NOT NULL CHECK (PinManagement IN (0,1)),
                    Wheelchair BOOLEAN NOT NULL CHECK (Wheelchair IN (0,1)),
                    LastModified DATETIME NOT NULL,
                    LastNotified DATETIME NOT NULL DEFAULT 0
                )");

                // Copies rows by explicit column lists. SQLite matches identifiers without regard
                // to case, so ATMId reads the AtmId column, and Longtitude feeds Longitude. A row
                // breaking a CHECK or repeating an Id fails the insert and rolls back the whole
                // rebuild.
                c.Execute($@"INSERT INTO {DatabaseConstants.FavouriteAtmsTable} (
                    {DatabaseConstants.FavouriteAtms.Id},
                    {DatabaseConstants.FavouriteAtms.Latitude},
                    {DatabaseConstants.FavouriteAtms.Longitude},
                    {DatabaseConstants.FavouriteAtms.Title},
                    {DatabaseConstants.FavouriteAtms.Premises},
                    {DatabaseConstants.FavouriteAtms.Street},
                    {DatabaseConstants.FavouriteAtms.Address},
                    {DatabaseConstants.FavouriteAtms.County},
                    {DatabaseConstants.FavouriteAtms.PostCode},
                    {DatabaseConstants.FavouriteAtms.Town},
                    {DatabaseConstants.FavouriteAtms.Country},
                    Charge,
                    Mobile,
                    {DatabaseConstants.FavouriteAtms.FiverNotes},
                    {DatabaseConstants.FavouriteAtms.Audio},
                    {DatabaseConstants.FavouriteAtms.DepositCapability},
                    {DatabaseConstants.FavouriteAtms.DepositDenomination},
                    {DatabaseConstants.FavouriteAtms.DepositForeignCurrencies},
                    {DatabaseConstants.FavouriteAtms.PinManagement},
                    {DatabaseConstants.FavouriteAtms.Wheelchair},
                    {DatabaseConstants.FavouriteAtms.LastModified},
                    {DatabaseConstants.FavouriteAtms.LastNotified}
                ) SELECT 
                    ATMId,
                    Latitude,
                    Longtitude,
                    Title,
                    Premises,
                    Street,
                    Address,
                    County,
                    PostCode,
                    Town,
                    Country,
                    Charge,
                    Mobile,
                    FiverNotes,
                    Audio,
                    DepositCapability,
                    DepositDenomination,
                    DepositForeignCurrencies,
                    PinManagement,
                    Wheelchair,
                    LastModified,
                    LastNotified
                FROM Temp_Atms
                ");

                // Removes the renamed old table once its rows are in the new one; Temp_Atms is
                // then free for the next rebuild.
                c.Execute("DROP TABLE Temp_Atms");
            });

            return true;
        }

        /// <summary>
        /// Create the post office tables for migration 5.
        /// </summary>
        /// <returns>The post office tables.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> CreatePostOfficesTables(SQLiteAsyncConnection connection)
        {
            // Both tables are created in one transaction, so either both exist afterwards or
            // neither does.
            await connection.RunInTransactionAsync(c =>
            {
                // Id is the key that the opening hours rows point at. LastNotified defaults to 0,
                // as in the ATM table.
                c.Execute($@"
                CREATE TABLE {DatabaseConstants.FavouritePostOfficesTable} (
                    Id TEXT NOT NULL PRIMARY KEY,
                    Latitude DOUBLE NOT NULL CHECK (Latitude BETWEEN -90 AND 90),
                    Longitude DOUBLE NOT NULL CHECK(Longitude BETWEEN -180 AND 180),
                    Address1 TEXT NOT NULL,
                    Address2 TEXT NOT NULL,
                    Address3 TEXT NOT NULL,
                    Address4 TEXT NOT NULL,
                    Address5 TEXT NOT NULL,
                    PostCode TEXT NOT NULL,
                    LocationName TEXT NOT NULL,
                    LastModified DATETIME NOT NULL,
                    LastNotified DATETIME NOT NULL DEFAULT 0
                )");

                // The composite key allows at most one row per post office per DayIndex. ON DELETE
                // and ON UPDATE CASCADE remove or re-key the hours together with their post
                // office, on connections with SQLite foreign key enforcement turned on. AmTo and
                // PmFrom accept NULL; AmFrom and PmTo do not.
                c.Execute($@"
                CREATE TABLE {DatabaseConstants.PostOfficeOpeningHoursTable} (
                    PostOfficeId TEXT NOT NULL,
                    DayIndex INTEGER NOT NULL,
                    AmFrom INTEGER NOT NULL,
                    AmTo INTEGER NULL,
                    PmFrom INTEGER NULL,
                    PmTo INTEGER NOT NULL,
                    PRIMARY KEY (PostOfficeId, DayIndex),
                    FOREIGN KEY (PostOfficeId)
                        REFERENCES {DatabaseConstants.FavouritePostOfficesTable}(Id)
                        ON DELETE CASCADE
                        ON UPDATE CASCADE
                )");
            });

            return true;
        }

        /// <summary>
        /// Create the include post offices column in filter toggles table for migration 6.
        /// </summary>
        /// <returns>The include post offices column in filter toggles.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> CreateIncludePostOfficesColumnInFilterToggles(SQLiteAsyncConnection connection)
        {
            await connection.RunInTransactionAsync(c =>
            {
                // NOT NULL with DEFAULT 1, so the existing filter row is given 1 for this column.
                c.Execute($@"ALTER TABLE {DatabaseConstants.FilterTogglesTable} ADD COLUMN {DatabaseConstants.FilterToggles.IncludePostOffices}
                BOOLEAN NOT NULL CHECK ({DatabaseConstants.FilterToggles.IncludePostOffices} IN (0,1)) DEFAULT 1");
            });

            return true;
        }

        /// <summary>
        /// Removes the Mobile column from the FavouriteAtms table in migration 7.
        /// </summary>
        /// <returns>The mobile column from favourite atms table.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> RemoveMobileColumnFromFavouriteAtmsTable(SQLiteAsyncConnection connection)
        {
            // Rebuilds FavouriteAtms without Mobile, using the same rename, create, copy and drop
            // steps in one transaction as CorrectAtmsTableColumns.
            await connection.RunInTransactionAsync(c =>
            {
                c.Execute($"ALTER TABLE {DatabaseConstants.FavouriteAtmsTable} RENAME TO Temp_Atms");

// Identical to the layout from CorrectAtmsTableColumns, minus the Mobile column.
c.Execute($@"
                CREATE TABLE {DatabaseConstants.FavouriteAtmsTable} (
                    Id TEXT NOT NULL PRIMARY KEY,
                    Latitude DOUBLE NOT NULL CHECK (Latitude BETWEEN -90 AND 90),
                    Longitude DOUBLE NOT NULL CHECK (Longitude BETWEEN -180 AND 180),
                    Title TEXT NOT NULL,
                    Premises TEXT NOT NULL,
                    Street TEXT NOT NULL,
                    Address TEXT NOT NULL,
                    County TEXT NOT NULL,
                    PostCode TEXT NOT NULL,
                    Town TEXT NOT NULL,
                    Country TEXT NOT NULL,
                    Charge INTEGER NOT NULL,
                    FiverNotes BOOLEAN NOT NULL CHECK (FiverNotes IN (0,1)),
                    Audio BOOLEAN NOT NULL CHECK (Audio IN (0,1)),
                    DepositCapability INTEGER NOT NULL,
                    DepositDenomination INTEGER NOT NULL,
                    DepositForeignCurrencies BOOLEAN NOT NULL CHECK (DepositForeignCurrencies IN (0,1)),
                    PinManagement BOOLEAN NOT NULL CHECK (PinManagement IN (0,1)),
                    Wheelchair BOOLEAN NOT NULL CHECK (Wheelchair IN (0,1)),
                    LastModified DATETIME NOT NULL,
                    LastNotified DATETIME NOT NULL DEFAULT 0
                )");

                // Mobile is left out of both lists, so its values are discarded; every other
                // column is copied by the same name.
                c.Execute($@"INSERT INTO {DatabaseConstants.FavouriteAtmsTable} (
                    {DatabaseConstants.FavouriteAtms.Id},
                    {DatabaseConstants.FavouriteAtms.Latitude},
                    {DatabaseConstants.FavouriteAtms.Longitude},
                    {DatabaseConstants.FavouriteAtms.Title},
                    {DatabaseConstants.FavouriteAtms.Premises},
                    {DatabaseConstants.FavouriteAtms.Street},
                    {DatabaseConstants.FavouriteAtms.Address},
                    {DatabaseConstants.FavouriteAtms.County},
                    {DatabaseConstants.FavouriteAtms.PostCode},
                    {DatabaseConstants.FavouriteAtms.Town},
                    {DatabaseConstants.FavouriteAtms.Country},
                    Charge,
                    {DatabaseConstants.FavouriteAtms.FiverNotes},
                    {DatabaseConstants.FavouriteAtms.Audio},
                    {DatabaseConstants.FavouriteAtms.DepositCapability},
                    {DatabaseConstants.FavouriteAtms.DepositDenomination},
                    {DatabaseConstants.FavouriteAtms.DepositForeignCurrencies},
                    {DatabaseConstants.FavouriteAtms.PinManagement},
                    {DatabaseConstants.FavouriteAtms.Wheelchair},
                    {DatabaseConstants.FavouriteAtms.LastModified},
                    {DatabaseConstants.FavouriteAtms.LastNotified}
                ) SELECT 
                    Id,
                    Latitude,
                    Longitude,
                    Title,
                    Premises,
                    Street,
                    Address,
                    County,
                    PostCode,
                    Town,
                    Country,
                    Charge,
                    FiverNotes,
                    Audio,
                    DepositCapability,
                    DepositDenomination,
                    DepositForeignCurrencies,
                    PinManagement,
                    Wheelchair,
                    LastModified,
                    LastNotified
                FROM Temp_Atms
                ");

                // Drops the renamed copy, leaving only the new FavouriteAtms and freeing the
                // Temp_Atms name.
                c.Execute("DROP TABLE Temp_Atms");
            });

            return true;
        }

        /// <summary>
        /// Removes the Mobile column from the FilterToggles table in migration 8.
        /// </summary>
        /// <returns>The mobile column from filter toggles table.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> RemoveMobileColumnFromFilterTogglesTable(SQLiteAsyncConnection connection)
        {
            await connection.RunInTransactionAsync(c =>
            {
                // FilterToggles is rebuilt with the same four steps, using its own temporary name.
                c.Execute($"ALTER TABLE {DatabaseConstants.FilterTogglesTable} RENAME TO Temp_FilterToggles");

// Keeps the five remaining toggles plus IncludePostOffices. That column now has DEFAULT 1 in the
// table definition, the same default it had when migration 6 appended it.
c.Execute($@"
                CREATE TABLE {DatabaseConstants.FilterTogglesTable} (
                    FiverNotes BOOLEAN NOT NULL DEFAULT 0 CHECK (FiverNotes IN (0,1)),
                    Audio BOOLEAN NOT NULL DEFAULT 0 CHECK (Audio IN (0,1)),
                    PinManagement BOOLEAN NOT NULL DEFAULT 0 CHECK (PinManagement IN (0,1)),
                    Wheelchair BOOLEAN NOT NULL DEFAULT 0 CHECK (Wheelchair IN (0,1)),
                    OnlyFreeToUse BOOLEAN NOT NULL DEFAULT 0 CHECK (OnlyFreeToUse IN (0,1)),
                    IncludePostOffices BOOLEAN NOT NULL DEFAULT 1 CHECK (IncludePostOffices IN (0,1))
                )");

                // Mobile is omitted and the other six values are copied, so the existing row keeps
                // its toggle values.
                c.Execute($@"INSERT INTO {DatabaseConstants.FilterTogglesTable} (
                    FiverNotes,
                    Audio,
                    PinManagement,
                    Wheelchair,
                    OnlyFreeToUse,
                    IncludePostOffices
                ) SELECT 
                    FiverNotes,
                    Audio,
                    PinManagement,
                    Wheelchair,
                    OnlyFreeToUse,
                    IncludePostOffices
                FROM Temp_FilterToggles
                ");

                // Drops the temporary copy once its row has been moved into the new table.
                c.Execute("DROP TABLE Temp_FilterToggles");
            });

            return true;
        }

        /// <summary>
        /// Migration to clear data in HasPresentedTutorial column in migration ID 9.
        /// </summary>
        /// <returns>Boolean to indicate success</returns>
        /// <param name="connection">Sqlite connection to use</param>
        public static async Task<bool> ClearTutorialStateColumnInPreferences(SQLiteAsyncConnection connection)
        {
            await connection.RunInTransactionAsync(c =>
            {
                // Sets the flag to 0 on every preferences row, not only the first.
                c.Execute($"UPDATE {DatabaseConstants.UserPreferencesTable} SET HasPresentedTutorial = 0");
            });

            return true;
        }

        /// <summary>
        /// Migration to add a column for Cashback at a till to the ATM (and shop) property in migration 10
        /// </summary>
        /// <returns>Boolean to indicate success</returns>
        /// <param name="connection">Sqlite connection to use</param>
        public static async Task<bool> AddCashbackAtmType(SQLiteAsyncConnection connection)
        {
            await connection.RunInTransactionAsync(c =>
            {
                // Rebuilding, rather than using ADD COLUMN, lets the new Type column sit directly
                // after Longitude.
                c.Execute($"ALTER TABLE {DatabaseConstants.FavouriteAtmsTable} RENAME TO Temp_Atms");

// Type is NOT NULL with DEFAULT 'ATM', which lets the copy below leave it out.
c.Execute($@"
                CREATE TABLE {DatabaseConstants.FavouriteAtmsTable} (
                    Id TEXT NOT NULL PRIMARY KEY,
                    Latitude DOUBLE NOT NULL CHECK (Latitude BETWEEN -90 AND 90),
                    Longitude DOUBLE NOT NULL CHECK (Longitude BETWEEN -180 AND 180),
					Type TEXT NOT NULL DEFAULT 'ATM',
                    Title TEXT NOT NULL,
                    Premises TEXT NOT NULL,
                    Street TEXT NOT NULL,
                    Address TEXT NOT NULL,
                    County TEXT NOT NULL,
                    PostCode TEXT NOT NULL,
                    Town TEXT NOT NULL,
                    Country TEXT NOT NULL,
                    Charge INTEGER NOT NULL,
                    FiverNotes BOOLEAN NOT NULL CHECK (FiverNotes IN (0,1)),
                    Audio BOOLEAN NOT NULL CHECK (Audio IN (0,1)),
                    DepositCapability INTEGER NOT NULL,
                    DepositDenomination INTEGER NOT NULL,
                    DepositForeignCurrencies BOOLEAN NOT NULL CHECK (DepositForeignCurrencies IN (0,1)),
                    PinManagement BOOLEAN NOT NULL CHECK (PinManagement IN (0,1)),
                    Wheelchair BOOLEAN NOT NULL CHECK (Wheelchair IN (0,1)),
                    LastModified DATETIME NOT NULL,
                    LastNotified DATETIME NOT NULL DEFAULT 0
                )");

                // Type is in neither list, so every copied favourite takes the default 'ATM'; all
                // other columns keep their values.
                c.Execute($@"INSERT INTO {DatabaseConstants.FavouriteAtmsTable} (
                    Id,
                    Latitude,
                    Longitude,
                    Title,
                    Premises,
                    Street,
                    Address,
                    County,
                    PostCode,
                    Town,
                    Country,
                    Charge,
                    FiverNotes,
                    Audio,
                    DepositCapability,
                    DepositDenomination,
                    DepositForeignCurrencies,
                    PinManagement,
                    Wheelchair,
                    LastModified,
                    LastNotified
                ) SELECT 
                    Id,
                    Latitude,
                    Longitude,
                    Title,
                    Premises,
                    Street,
                    Address,
                    County,
                    PostCode,
                    Town,
                    Country,
                    Charge,
                    FiverNotes,
                    Audio,
                    DepositCapability,
                    DepositDenomination,
                    DepositForeignCurrencies,
                    PinManagement,
                    Wheelchair,
                    LastModified,
                    LastNotified
                FROM Temp_Atms
                ");

                c.Execute("DROP TABLE Temp_Atms");
            });

            return true;
        }

        /// <summary>
        /// Create the include cashback at till column in filter toggles table for migration 11.
        /// </summary>
        /// <returns>The include cashback at till column.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> CreateIncludeCashbackAtTillColumnInTogglesTable(SQLiteAsyncConnection connection)
        {
            // NOT NULL with DEFAULT 1, so the existing toggle row starts with 1 in the new column.
            await connection.ExecuteAsync($@"ALTER TABLE {DatabaseConstants.FilterTogglesTable} ADD COLUMN {DatabaseConstants.FilterToggles.IncludeCashbackAtTheTill}
                BOOLEAN NOT NULL CHECK ({DatabaseConstants.FilterToggles.IncludeCashbackAtTheTill} IN (0,1)) DEFAULT 1").ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Just a spacer to increase migration number version
        /// </summary>
        /// <returns>Always true.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> SpacerToIncreaseMigrationVersion(SQLiteAsyncConnection connection)
        {
            // Does nothing and returns true. Each spacer slot in MigrationActions still raises
            // user_version by one and gets its own suffixed row in Migrations.
            return true;
        }

        /// <summary>
        /// Set the user tutorial to "not started" so the tutorial appears on the next app open.
        /// </summary>
        /// <returns>The quick start to show after update.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> SetQuickStartToShowAfterUpdate(SQLiteAsyncConnection connection)
        {
            // Same reset as ClearTutorialStateColumnInPreferences, without a transaction. The step
            // sits at indexes 13 and 29, so a database upgrading from below 13 has the flag reset
            // twice.
            await connection.ExecuteAsync($@"UPDATE {DatabaseConstants.UserPreferencesTable} SET HasPresentedTutorial = 0").ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Add the column to allow toggling banking hubs visibility in migration 15.
        /// </summary>
        /// <returns>The include banking hubs column in toggles table.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> CreateIncludeBankingHubsColumnInTogglesTable(SQLiteAsyncConnection connection)
        {
            // NOT NULL with DEFAULT 1, so the existing toggle row gets 1.
            await connection.ExecuteAsync($@"ALTER TABLE {DatabaseConstants.FilterTogglesTable} ADD COLUMN {DatabaseConstants.FilterToggles.IncludeBankingHubs}
                BOOLEAN NOT NULL CHECK ({DatabaseConstants.FilterToggles.IncludeBankingHubs} IN (0,1)) DEFAULT 1").ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Create the banking hubs tables in migration 16.
        /// </summary>
        /// <returns>The banking hubs tables.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> CreateBankingHubsTables(SQLiteAsyncConnection connection)
        {
            // Same two-table pattern as the post office tables, created together in one
            // transaction.
            await connection.RunInTransactionAsync(c =>
            {
                // Same layout as the post office table plus UrlName, which is NOT NULL and carries
                // a default so inserts can leave it out.
                c.Execute($@"
                CREATE TABLE {DatabaseConstants.FavouriteBankingHubsTable} (
                    Id TEXT NOT NULL PRIMARY KEY,
                    Latitude DOUBLE NOT NULL CHECK (Latitude BETWEEN -90 AND 90),
                    Longitude DOUBLE NOT NULL CHECK(Longitude BETWEEN -180 AND 180),
                    Address1 TEXT NOT NULL,
                    Address2 TEXT NOT NULL,
                    Address3 TEXT NOT NULL,
                    Address4 TEXT NOT NULL,
                    Address5 TEXT NOT NULL,
                    PostCode TEXT NOT NULL,
                    LocationName TEXT NOT NULL,
					UrlName TEXT NOT NULL DEFAULT '',
                    LastModified DATETIME NOT NULL,
                    LastNotified DATETIME NOT NULL DEFAULT 0
                )");

                // One hours row per hub per DayIndex, with the same cascade rules as the post
                // office hours.
                c.Execute($@"
                CREATE TABLE {DatabaseConstants.BankingHubsOpeningHoursTable} (
                    BankingHubId TEXT NOT NULL,
                    DayIndex INTEGER NOT NULL,
                    AmFrom INTEGER NOT NULL,
                    AmTo INTEGER NULL,
                    PmFrom INTEGER NULL,
                    PmTo INTEGER NOT NULL,
                    PRIMARY KEY (BankingHubId, DayIndex),
                    FOREIGN KEY (BankingHubId)
                        REFERENCES {DatabaseConstants.FavouriteBankingHubsTable}(Id)
                        ON DELETE CASCADE
                        ON UPDATE CASCADE
                )");
            });

            return true;
        }

        /// <summary>
        /// Adds a column to the FilterToggles table to include Jalmelio Cashback Points in the map in migration 17.
        /// </summary>
        /// <returns>The include Jalmelio cashback point column in toggles table.</returns>
        /// <param name="connection">Sqlite connection instance.</param>
        public static async Task<bool> CreateIncludeJalmelioCashbackPointColumnInTogglesTable(SQLiteAsyncConnection connection)
        {
            // DEFAULT 1 here; ModifyFilterTable later recreates this column with DEFAULT 0.
            await connection.ExecuteAsync($@"ALTER TABLE {DatabaseConstants.FilterTogglesTable} ADD COLUMN {DatabaseConstants.FilterToggles.IncludeJalmelioCashbackPoint}
                BOOLEAN NOT NULL CHECK ({DatabaseConstants.FilterToggles.IncludeJalmelioCashbackPoint} IN (0,1)) DEFAULT 1").ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Create the Jalmelio Cashback Point tables in migration 18.
        /// </summary>
        /// <returns>The Jalmelio Cashback Point tables.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> CreateJalmelioCashbackPointTables(SQLiteAsyncConnection connection)
        {
            await connection.RunInTransactionAsync(c =>
            {
                // Same column layout as the post office favourites table.
                c.Execute($@"
                CREATE TABLE {DatabaseConstants.FavouriteJalmelioCashbackPointTable} (
                    Id TEXT NOT NULL PRIMARY KEY,
                    Latitude DOUBLE NOT NULL CHECK (Latitude BETWEEN -90 AND 90),
                    Longitude DOUBLE NOT NULL CHECK(Longitude BETWEEN -180 AND 180),
                    Address1 TEXT NOT NULL,
                    Address2 TEXT NOT NULL,
                    Address3 TEXT NOT NULL,
                    Address4 TEXT NOT NULL,
                    Address5 TEXT NOT NULL,
                    PostCode TEXT NOT NULL,
                    LocationName TEXT NOT NULL,
                    LastModified DATETIME NOT NULL,
                    LastNotified DATETIME NOT NULL DEFAULT 0
                )");

                // The composite key allows one hours row per JalmelioCashbackPointId and DayIndex.
                c.Execute($@"
                CREATE TABLE {DatabaseConstants.JalmelioCashbackPointOpeningHoursTable} (
                    JalmelioCashbackPointId TEXT NOT NULL,
                    DayIndex INTEGER NOT NULL,
                    AmFrom INTEGER NOT NULL,
                    AmTo INTEGER NULL,
                    PmFrom INTEGER NULL,
                    PmTo INTEGER NOT NULL,
                    PRIMARY KEY (JalmelioCashbackPointId, DayIndex),
                    FOREIGN KEY (JalmelioCashbackPointId)
                        REFERENCES {DatabaseConstants.FavouriteBankingHubsTable}(Id)
                        ON DELETE CASCADE
                        ON UPDATE CASCADE
                )");
            });

            return true;
        }

        /// <summary>
        /// Renames the Charge column in the Favourite Atms table to Withdrawal charge adds Deposit Charge column to the Favourite Atms table in migration 19
        /// </summary>
        /// <returns>The deposit charge column in favourite atms table.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> CreateDepositChargeColumnInFavouriteAtmsTable(SQLiteAsyncConnection connection)
        {
            await connection.RunInTransactionAsync(c =>
            {
                // Rebuild that renames Charge to WithdrawalCharge and adds DepositCharge, using
                // the same fixed Temp_Atms name.
                c.Execute($"ALTER TABLE {DatabaseConstants.FavouriteAtmsTable} RENAME TO Temp_Atms");

                // DepositCharge is NOT NULL with DEFAULT 0, so the copy below can leave it out.
                c.Execute($@"
                CREATE TABLE {DatabaseConstants.FavouriteAtmsTable} (
                    Id TEXT NOT NULL PRIMARY KEY,
                    Latitude DOUBLE NOT NULL CHECK (Latitude BETWEEN -90 AND 90),
                    Longitude DOUBLE NOT NULL CHECK (Longitude BETWEEN -180 AND 180),
					Type TEXT NOT NULL DEFAULT 'ATM',
                    Title TEXT NOT NULL,
                    Premises TEXT NOT NULL,
                    Street TEXT NOT NULL,
                    Address TEXT NOT NULL,
                    County TEXT NOT NULL,
                    PostCode TEXT NOT NULL,
                    Town TEXT NOT NULL,
                    Country TEXT NOT NULL,
                    WithdrawalCharge INTEGER NOT NULL,
                    DepositCharge INTEGER NOT NULL DEFAULT 0,
                    FiverNotes BOOLEAN NOT NULL CHECK (FiverNotes IN (0,1)),
                    Audio BOOLEAN NOT NULL CHECK (Audio IN (0,1)),
                    DepositCapability INTEGER NOT NULL,
                    DepositDenomination INTEGER NOT NULL,
                    DepositForeignCurrencies BOOLEAN NOT NULL CHECK (DepositForeignCurrencies IN (0,1)),
                    PinManagement BOOLEAN NOT NULL CHECK (PinManagement IN (0,1)),
                    Wheelchair BOOLEAN NOT NULL CHECK (Wheelchair IN (0,1)),
                    LastModified DATETIME NOT NULL,
                    LastNotified DATETIME NOT NULL DEFAULT 0
                )");

// The old Charge value is copied into WithdrawalCharge. DepositCharge is in neither list, so every
// copied row gets 0. Type is carried across, keeping the values stored since AddCashbackAtmType.
c.Execute($@"INSERT INTO {DatabaseConstants.FavouriteAtmsTable} (
                    Id,
                    Latitude,
                    Longitude,
                    Type,
                    Title,
                    Premises,
                    Street,
                    Address,
                    County,
                    PostCode,
                    Town,
                    Country,
                    WithdrawalCharge,
                    FiverNotes,
                    Audio,
                    DepositCapability,
                    DepositDenomination,
                    DepositForeignCurrencies,
                    PinManagement,
                    Wheelchair,
                    LastModified,
                    LastNotified
                ) SELECT 
                    Id,
                    Latitude,
                    Longitude,
                    Type,
                    Title,
                    Premises,
                    Street,
                    Address,
                    County,
                    PostCode,
                    Town,
                    Country,
                    Charge,
                    FiverNotes,
                    Audio,
                    DepositCapability,
                    DepositDenomination,
                    DepositForeignCurrencies,
                    PinManagement,
                    Wheelchair,
                    LastModified,
                    LastNotified
                FROM Temp_Atms
                ");

                // Drops the renamed copy after its rows have moved, freeing Temp_Atms again.
                c.Execute("DROP TABLE Temp_Atms");
            });

            return true;
        }

        /// <summary>
        /// Add the column to allow toggling deposit notes availability in migration 20.
        /// </summary>
        /// <returns>The include deposit notes column in toggles table.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> CreateIncludeDepositNotesColumnInTogglesTable(SQLiteAsyncConnection connection)
        {
            // DEFAULT 0, unlike the include toggles, so the existing row starts at 0 for this
            // column.
            await connection.ExecuteAsync($@"ALTER TABLE {DatabaseConstants.FilterTogglesTable} ADD COLUMN {DatabaseConstants.FilterToggles.DepositNotes}
                BOOLEAN NOT NULL CHECK ({DatabaseConstants.FilterToggles.DepositNotes} IN (0,1)) DEFAULT 0").ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Add the column to allow toggling deposit coins availability in migration 21.
        /// </summary>
        /// <returns>The include deposit coins column in toggles table.</returns>
        /// <param name="connection">Connection.</param>
        public static async Task<bool> CreateIncludeDepositCoinsColumnInTogglesTable(SQLiteAsyncConnection connection)
        {
            // DEFAULT 0, as for deposit notes; the existing row gets 0.
            await connection.ExecuteAsync($@"ALTER TABLE {DatabaseConstants.FilterTogglesTable} ADD COLUMN {DatabaseConstants.FilterToggles.DepositCoins}
                BOOLEAN NOT NULL CHECK ({DatabaseConstants.FilterToggles.DepositCoins} IN (0,1)) DEFAULT 0").ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Adds a column to the UserPreferences table for storing whether the user has agreed to the disclosure screen in migration 25
        /// </summary>
        /// <returns>The has presented disclosure in user preferences.</returns>
        /// <param name="connection">Sqlite connection instance.</param>
        public static async Task<bool> CreateHasPresentedDisclosureInUserPreferences(SQLiteAsyncConnection connection)
        {
            int hasColumn = await connection.ExecuteScalarAsync<int>($@"SELECT COUNT(*) AS CNTREC FROM pragma_table_info('{DatabaseConstants.UserPreferencesTable}') WHERE name='{DatabaseConstants.UserPreferences.HasPresentedDisclosure}'").ConfigureAwait(false);

            if (hasColumn == 0)
            {
                DebugHelpers.L($"Add {DatabaseConstants.UserPreferences.HasPresentedDisclosure} to table {DatabaseConstants.UserPreferencesTable}");
                await connection.ExecuteAsync($@"ALTER TABLE {DatabaseConstants.UserPreferencesTable} ADD COLUMN {DatabaseConstants.UserPreferences.HasPresentedDisclosure}
                BOOLEAN NOT NULL CHECK ({DatabaseConstants.UserPreferences.HasPresentedDisclosure} IN (0,1)) DEFAULT false").ConfigureAwait(false);
            }
            else
            {
                // Both branches end in returning true, so an existing column still counts as a
                // successful step.
                DebugHelpers.L($"{DatabaseConstants.UserPreferencesTable} contains {DatabaseConstants.UserPreferences.HasPresentedDisclosure}");
            }

            return true;
        }

        /// <summary>
        /// Adds a column to the UserPreferences table for storing whether the user has granted locaiton permissions
        /// in migration 26
        /// </summary>
        /// <returns>The has granted permission to user preferences table.</returns>
        /// <param name="connection">Sqlite connection instance.</param>
        public static async Task<bool> CreateHasGrantedPermissionInUserPreferences(SQLiteAsyncConnection connection)
        {
            // Same existence check as for HasPresentedDisclosure, applied to the permission
            // column.
            int hasColumn = await connection.ExecuteScalarAsync<int>($@"SELECT COUNT(*) AS CNTREC FROM pragma_table_info('{DatabaseConstants.UserPreferencesTable}') WHERE name='{DatabaseConstants.UserPreferences.HasGrantedPermission}'").ConfigureAwait(false);

            if (hasColumn == 0)
            {
                DebugHelpers.L($"Add {DatabaseConstants.UserPreferences.HasGrantedPermission} to table {DatabaseConstants.UserPreferencesTable}");
                await connection.ExecuteAsync($@"ALTER TABLE {DatabaseConstants.UserPreferencesTable} ADD COLUMN {DatabaseConstants.UserPreferences.HasGrantedPermission}
                BOOLEAN NOT NULL CHECK ({DatabaseConstants.UserPreferences.HasGrantedPermission} IN (0,1)) DEFAULT false").ConfigureAwait(false);
            }
            else
            {
                // The step succeeds without changes when the column is already there.
                DebugHelpers.L($"{DatabaseConstants.UserPreferencesTable} contains {DatabaseConstants.UserPreferences.HasGrantedPermission}");
            }

            return true;
        }

        /// <summary>
        /// Creates the migrations table to keep the database in sync with code, and applies existing migrations in migration 27
        /// </summary>
        /// <returns>The migrations table.</returns>
        /// <param name="connection">Sqlite connection instance.</param>
        public static async Task<bool> CreateMigrationsTable(SQLiteAsyncConnection connection)
        {
            int hasTable = await connection.ExecuteScalarAsync<int>($@"SELECT COUNT(*) AS CNTREC FROM pragma_table_info('{DatabaseConstants.MigrationsTable}') ").ConfigureAwait(false);

            if (hasTable == 0)
            {
                DebugHelpers.L($"{nameof(CreateMigrationsTable)}: Creating table {DatabaseConstants.MigrationsTable}");

                // MigrationName is the primary key, which is why repeated names get a version
                // suffix before they are inserted. Version holds index + 1.
                await connection.ExecuteAsync($@"
                    CREATE TABLE {DatabaseConstants.MigrationsTable} (
                        {DatabaseConstants.Migrations.MigrationName} TEXT NOT NULL PRIMARY KEY,
                        {DatabaseConstants.Migrations.Version} INTEGER NOT NULL
                
                    )");

                // The current user_version says how many steps ran before this table existed.
                int databaseVersion = await connection.ExecuteScalarAsync<int>("PRAGMA user_version").ConfigureAwait(false);
                DebugHelpers.L($"{nameof(CreateMigrationsTable)}: Database version is {databaseVersion}");

                // update existing migrations from user pragma
                if (databaseVersion > 0)
                {
                    // Back-fills one row per applied index: with user_version 5, indexes 0 to 4
                    // are recorded with versions 1 to 5. The row count then equals user_version,
                    // as ValidateMigrations expects.
                    for (int version = 0; version < databaseVersion; version++)
                    {
                        string migrationName = MigrationNames[version];

                        // Only the spacer name gets the three-digit suffix in this back-fill; for
                        // example, index 12 is stored as SpacerToIncreaseMigrationVersion_012.
                        if (migrationName.Equals("SpacerToIncreaseMigrationVersion"))
                        {
                            migrationName = $"{migrationName}_{version:0##}";
                        }

                        // On a table that was just created, this check finds nothing, so every
                        // index below user_version is inserted.
                        bool isMigrationApplied = await CheckIfMigrationPresentInTable(connection, migrationName, version);

                        if (!isMigrationApplied)
                        {
                            DebugHelpers.L($"{nameof(CreateMigrationsTable)}: Adding migration {migrationName} name into database from V{version} to V{version + 1}");

                            await AddMigrationToMigrationTable(connection, migrationName, version).ConfigureAwait(false);

                            DebugHelpers.L($"{nameof(CreateMigrationsTable)}: Completed adding {migrationName} into database from V{version} to V{version + 1}");
                        }
                    }
                }
            }
            else
            {
                DebugHelpers.L($"{nameof(CreateMigrationsTable)}: {DatabaseConstants.MigrationsTable} table already created!");
            }

            return true;
        }

        /// <summary>
        /// Checks if migration is present in table, and returns the relevant state
        /// </summary>
        /// <returns>The the migration is present in table state.</returns>
        /// <param name="connection">Sqlite connection instance.</param>
        /// <param name="migrationName">Migration name to check.</param>
        /// <param name="version">Current migration version.</param>
        private static async Task<bool> CheckIfMigrationPresentInTable(SQLiteAsyncConnection connection,
            string migrationName, int version)
        {
            // The stored version is index + 1, matching what AddMigrationToMigrationTable writes,
            // and both name and version must match. Because the name is the primary key, the count
            // is 0 or 1.
            int hasMigration = await connection.ExecuteScalarAsync<int>($"SELECT COUNT(*) FROM '{DatabaseConstants.MigrationsTable}' WHERE {DatabaseConstants.Migrations.MigrationName}=? AND {DatabaseConstants.Migrations.Version} = ?", migrationName, version + 1).ConfigureAwait(false);

            // A row that has the name but a different version is treated as not present.
            if (hasMigration == 1)
            {
                DebugHelpers.L($"Migration: {migrationName} is present in table");

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the migration to migration table
        /// </summary>
        /// <returns>A boolean representing success or not.</returns>
        /// <param name="connection">Sqlite connection instance.</param>
        /// <param name="migrationName">Migration name to use in table.</param>
        /// <param name="version">Current migration version.</param>
        private static async Task<bool> AddMigrationToMigrationTable(SQLiteAsyncConnection connection,
            string migrationName, int version)
        {
            DebugHelpers.L($"Adding {migrationName} into table");

            // Writes version + 1, so each row records the version the database reaches after that
            // index. A name already in the table breaks the primary key and the insert throws;
            // inside UpdateIfOutdated, that becomes a failed migration.
            await connection.ExecuteAsync($@"
                INSERT INTO {DatabaseConstants.MigrationsTable} (
                    {DatabaseConstants.Migrations.MigrationName},
                    {DatabaseConstants.Migrations.Version}
                
                ) VALUES (?, ?)", migrationName, version + 1);

            // Always true; both callers ignore the result.
            return true;
        }

        /// <summary>
        /// Recreates the filter table with the current set of filter columns in migration 28.
        /// </summary>
        /// <returns>If the table was modified</returns>
        /// <param name="connection">Sqlite connection instance.</param>
        public static async Task<bool> ModifyFilterTable(SQLiteAsyncConnection connection)
        {
            // Drops FilterToggles and recreates it with 19 columns. Nothing is copied, so earlier
            // toggle values are not carried over. The new table has no rows until ValidateRecords
            // inserts its default row.
            await connection.RunInTransactionAsync(c =>
            {
                c.Execute($"DROP TABLE IF EXISTS {DatabaseConstants.FilterTogglesTable}");

                // Every column has a default, which is what lets INSERT DEFAULT VALUES in
                // ValidateRecords fill the row. The include columns default to 1, except
                // IncludeJalmelioCashbackPoint at 0, and the feature filters default to 0.
                c.Execute($@"
                    CREATE TABLE {DatabaseConstants.FilterTogglesTable} (
                        {DatabaseConstants.FilterToggles.Coins} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.Coins} IN (0,1)),
                        {DatabaseConstants.FilterToggles.FiverNotes} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.FiverNotes} IN (0,1)),
                        {DatabaseConstants.FilterToggles.Notes} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.Notes} IN (0,1)),
                        {DatabaseConstants.FilterToggles.Currency} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.Currency} IN (0,1)),
                        {DatabaseConstants.FilterToggles.DepositNotes} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.DepositNotes} IN (0,1)),
                        {DatabaseConstants.FilterToggles.DepositCoins} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.DepositCoins} IN (0,1)),
                        
                        {DatabaseConstants.FilterToggles.OnlyFreeToUse} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.OnlyFreeToUse} IN (0,1)),
                        {DatabaseConstants.FilterToggles.PinManagement} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.PinManagement} IN (0,1)),
                        {DatabaseConstants.FilterToggles.BalanceEnquiry} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.BalanceEnquiry} IN (0,1)),
                        {DatabaseConstants.FilterToggles.SomeoneToHelp} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.SomeoneToHelp} IN (0,1)),
                        
                        {DatabaseConstants.FilterToggles.Wheelchair} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.Wheelchair} IN (0,1)),
                        {DatabaseConstants.FilterToggles.StepFreeAccess} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.StepFreeAccess} IN (0,1)),
                        {DatabaseConstants.FilterToggles.HearingLoop} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.HearingLoop} IN (0,1)),
                        {DatabaseConstants.FilterToggles.Audio} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.Audio} IN (0,1)),
                        
                        {DatabaseConstants.FilterToggles.IncludeAtms} BOOLEAN NOT NULL DEFAULT 1 CHECK ({DatabaseConstants.FilterToggles.IncludeAtms} IN (0,1)),
                        {DatabaseConstants.FilterToggles.IncludePostOffices} BOOLEAN NOT NULL DEFAULT 1 CHECK ({DatabaseConstants.FilterToggles.IncludePostOffices} IN (0,1)),
                        {DatabaseConstants.FilterToggles.IncludeCashbackAtTheTill} BOOLEAN NOT NULL DEFAULT 1 CHECK ({DatabaseConstants.FilterToggles.IncludeCashbackAtTheTill} IN (0,1)),
                        {DatabaseConstants.FilterToggles.IncludeBankingHubs} BOOLEAN NOT NULL DEFAULT 1 CHECK ({DatabaseConstants.FilterToggles.IncludeBankingHubs} IN (0,1)),
                        {DatabaseConstants.FilterToggles.IncludeJalmelioCashbackPoint} BOOLEAN NOT NULL DEFAULT 0 CHECK ({DatabaseConstants.FilterToggles.IncludeJalmelioCashbackPoint} IN (0,1))
                    )");
            }).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Validates the migrations have been applied correctly.
        /// </summary>
        /// <returns>The migrations.</returns>
        /// <param name="connection">Connection.</param>
        private static async Task ValidateMigrations(SQLiteAsyncConnection connection)
        {
            // check number of rows in migration table matches the number of migrations
            int migrationCount = await connection.ExecuteScalarAsync<int>(
                $"SELECT COUNT(*) FROM {DatabaseConstants.MigrationsTable}");

            // Compares the Migrations row count with user_version. A version above the count means
            // some applied steps have no row; for example, version 30 with 28 rows throws here.
            int databaseVersion = await connection.ExecuteScalarAsync<int>("PRAGMA user_version").ConfigureAwait(false);

            if (databaseVersion > migrationCount)
            {
                throw new ArgumentOutOfRangeException($"{nameof(ValidateRecords)}: more migrations applied than present, are you missing some?");
            }

            // A zero on either side means nothing has been recorded, which also covers a database
            // that has not been migrated.
            if (migrationCount == 0 || databaseVersion == 0)
            {
                throw new Exception($"{nameof(ValidateRecords)}: no migrations applied");
            }

            // check that migrations in table match local arrays
            List<MigrationsViewModel> migrations = await connection.QueryAsync<MigrationsViewModel>(
                $"SELECT * FROM {DatabaseConstants.MigrationsTable}").ConfigureAwait(false);

            // Same empty check, applied to the fetched rows.
            if (migrations.Count() == 0)
            {
                throw new Exception($"{nameof(ValidateRecords)}: no migrations applied");
            }

            // Collects every mismatched name, so a single exception lists all of them.
            List<string> missingMigrations = new List<string>();

            // Compares row i with MigrationNames[i] by position, so the rows must come back in the
            // order they were added.
            for (int i = 0; i < migrations.Count(); i++)
            {
                // Suffixed names such as SpacerToIncreaseMigrationVersion_012 never equal the bare
                // list entry, so a prefix test accepts them. That test passes for a
                // spacer-prefixed row whatever MigrationNames[i] holds at that position.
                if (migrations[i].MigrationName.StartsWith("SpacerToIncreaseMigrationVersion") ||
                    migrations[i].MigrationName.Equals(MigrationNames[i]))
                {
                    DebugHelpers.L($"{nameof(ValidateRecords)}: migration {migrations[i].MigrationName} matches {MigrationNames[i]}");
                }
                else if (migrations[i].MigrationName.StartsWith("SetQuickStartToShowAfterUpdate") ||
                    migrations[i].MigrationName.Equals(MigrationNames[i]))
                {
                    // Same prefix rule for the suffixed quick-start rows, for example
                    // SetQuickStartToShowAfterUpdate_029.
                    DebugHelpers.L($"{nameof(ValidateRecords)}: migration {migrations[i].MigrationName} matches {MigrationNames[i]}");
                }
                else
                {
                    // Any other name that differs from the list entry at the same position is
                    // logged and kept for the exception below.
                    DebugHelpers.L($"{nameof(ValidateRecords)}: migration {migrations[i].MigrationName} does not match {MigrationNames[i]}");
                    missingMigrations.Add(migrations[i].MigrationName);
                }
            }

            if (missingMigrations.Any())
            {
                // Thrown only after every row has been compared, with the mismatched names joined
                // by commas.
                throw new Exception($"{nameof(ValidateRecords)}: missing migrations: {string.Join(",", missingMigrations)}");
            }
        }

        
        /// <summary>
        /// Actions to update the database. Must also update MigrationNames
        /// </summary>
        public static Func<SQLiteAsyncConnection, Task<bool>>[] MigrationActions = new Func<SQLiteAsyncConnection, Task<bool>>[] {
            CreateInitialSchema,
            CreateGeofenceColumnInPreferences,
            CreateGoogleMapColumnInPreferences,
            CreateTutorialStateColumnInPreferences,
            CorrectAtmsTableColumns, 						// Fix column names after rename
            CreatePostOfficesTables,						// New tables for post offices
            CreateIncludePostOfficesColumnInFilterToggles,
            RemoveMobileColumnFromFavouriteAtmsTable,       // Removed mobile column
            RemoveMobileColumnFromFilterTogglesTable,       // Removed mobile column
            ClearTutorialStateColumnInPreferences,          // Clear Tutorial State in preferences
            AddCashbackAtmType,                             // Add type column to favourite ATMs
            CreateIncludeCashbackAtTillColumnInTogglesTable,// Add column in Toggles to keep track of Cashback At Till toggle
            SpacerToIncreaseMigrationVersion,
            SetQuickStartToShowAfterUpdate,
            CreateIncludeBankingHubsColumnInTogglesTable,   // Banking Hubs
            CreateBankingHubsTables,
            CreateIncludeJalmelioCashbackPointColumnInTogglesTable,
            CreateJalmelioCashbackPointTables,
            CreateDepositChargeColumnInFavouriteAtmsTable,
            CreateIncludeDepositNotesColumnInTogglesTable,
            CreateIncludeDepositCoinsColumnInTogglesTable,
            SpacerToIncreaseMigrationVersion,
            SpacerToIncreaseMigrationVersion,
            SpacerToIncreaseMigrationVersion,
            CreateHasPresentedDisclosureInUserPreferences,
            CreateHasGrantedPermissionInUserPreferences,
            CreateMigrationsTable,
            ModifyFilterTable,
            SpacerToIncreaseMigrationVersion,
            SetQuickStartToShowAfterUpdate
	};

        /// <summary>
        /// List of Migration Names
        /// </summary>
        public static List<string> MigrationNames = new List<string>
        {
            "CreateInitialSchema",
            "CreateGeofenceColumnInPreferences",
            "CreateGoogleMapColumnInPreferences",
            "CreateTutorialStateColumnInPreferences",
            "CorrectAtmsTableColumns",
            "CreatePostOfficesTables",
            "CreateIncludePostOfficesColumnInFilterToggles",
            "RemoveMobileColumnFromFavouriteAtmsTable",
            "RemoveMobileColumnFromFilterTogglesTable",
            "ClearTutorialStateColumnInPreferences",
            "AddCashbackAtmType",
            "CreateIncludeCashbackAtTillColumnInTogglesTable",
            "SpacerToIncreaseMigrationVersion",
            "SetQuickStartToShowAfterUpdate",
            "CreateIncludeBankingHubsColumnInTogglesTable",   // Banking Hubs
            "CreateBankingHubsTables",
            "CreateIncludeJalmelioCashbackPointColumnInTogglesTable",
            "CreateJalmelioCashbackPointTables",
            "CreateDepositChargeColumnInFavouriteAtmsTable",
            "CreateIncludeDepositNotesColumnInTogglesTable",
            "CreateIncludeDepositCoinsColumnInTogglesTable",
            "SpacerToIncreaseMigrationVersion",
            "SpacerToIncreaseMigrationVersion",
            "SpacerToIncreaseMigrationVersion",
            "CreateHasPresentedDisclosureInUserPreferences",
            "CreateHasGrantedPermissionInUserPreferences",
            "CreateMigrationsTable",
            "ModifyFilterTable",
            "SpacerToIncreaseMigrationVersion",
            "SetQuickStartToShowAfterUpdate",
        };
    }
}
