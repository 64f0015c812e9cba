using System;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace LannoVan.Database
{
    /// <summary>
    /// Holds no state apart from MigrationActions; every method works only on the connection passed
    /// in.
    /// </summary>
    public static class DatabaseInitializer
    {
		/// <summary>
		/// Forces the filter toggles and preferences tables to exactly one row each: surplus rows
		/// are deleted, an empty table gets a fresh row, and a table with one row is left alone.
		/// </summary>
		public static async Task ValidateRecords(SQLiteAsyncConnection connection)
		{
			int currentFilterRows = await connection.ExecuteScalarAsync<int>($"SELECT COUNT(1) FROM {DatabaseConstants.FilterTogglesTable}")
				.ConfigureAwait(false);
			// This deletes count - 1 rows and keeps the one the LIMIT subquery leaves out. For
			// example, with 3 rows the subquery picks 2 rowids, those are deleted, and 1 row
			// remains. The table declares no key column, so rows are picked by SQLite's rowid.
			if (currentFilterRows >= 2)
			{
				await connection.ExecuteAsync($"DELETE FROM {DatabaseConstants.FilterTogglesTable} WHERE rowid IN (SELECT rowid FROM {DatabaseConstants.FilterTogglesTable} LIMIT {currentFilterRows - 1})")
					.ConfigureAwait(false);
			}
			else if (currentFilterRows == 0)
			{
				// DEFAULT VALUES fills each column from its declared default, so on a fully
				// migrated schema the new row has every filter off except IncludePostOffices and
				// IncludeCashbackAtTheTill, which default to 1.
				await connection.ExecuteAsync($"INSERT INTO {DatabaseConstants.FilterTogglesTable} DEFAULT VALUES")
					.ConfigureAwait(false);
			}

			int currentPreferencesRows = await connection.ExecuteScalarAsync<int>($"SELECT COUNT(1) FROM {DatabaseConstants.UserPreferencesTable}");
			// Same three cases as the filter table, handled independently of it.
			if (currentPreferencesRows >= 2)
			{
				// Uses the same count - 1 rule and rowid subquery as the filter table, since plain
				// SQLite has no DELETE ... LIMIT. For example, 2 rows gives LIMIT 1, which leaves
				// one row.
				await connection.ExecuteAsync($"DELETE FROM {DatabaseConstants.UserPreferencesTable} WHERE rowid IN (SELECT rowid FROM {DatabaseConstants.UserPreferencesTable} LIMIT ?)", currentPreferencesRows - 1)
					.ConfigureAwait(false);
			}
			else if (currentPreferencesRows == 0)
			{
				// Re-creates the single preferences row with 'Miles' as the distance unit, the
				// same seed CreateInitialSchema uses. Only that column is named; the ones later
				// migrations added take their defaults.
				await connection.ExecuteAsync($"INSERT INTO {DatabaseConstants.UserPreferencesTable} (DistanceUnits) VALUES ('Miles')")
					.ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Ordered list of migrations; the array index is the user_version a step upgrades from.
		/// For example, entry 0 runs at version 0 and leaves 1, and a database at version 3 runs
		/// entries 3 through 13 and ends at 14. New steps must be appended. Inserting, removing or
		/// reordering entries would make existing databases skip or repeat steps. Each function
		/// must throw or return false on failure.
		/// </summary>
		public static Func<SQLiteAsyncConnection, Task<bool>>[] MigrationActions =
			{
				CreateInitialSchema,
				CreateGeofenceColumnInPreferences,
                CreateGoogleMapColumnInPreferences,
                CreateTutorialStateColumnInPreferences,
                CorrectAtmsTableColumns,
                CreatePostOfficesTables,
				CreateIncludePostOfficesColumnInFilterToggles,
                RemoveMobileColumnFromFavouriteAtmsTable,
				RemoveMobileColumnFromFilterTogglesTable,
                ClearTutorialStateColumnInPreferences,
                AddCashbackAtmType,
                CreateIncludeCashbackAtTillColumnInTogglesTable,
                SpacerForSetQuickStart,
                SetQuickStartToShowAfterUpdate,
            };

		/// <summary>
		/// Loops over MigrationActions array and executes all required Migration Actions until the database is at the required schema
		/// </summary>
		/// <param name="connection">An open database connection.</param>
		/// <exception cref="Exception">
		/// Thrown when there is a migration failure.
		/// </exception>
		public static async Task UpdateIfOutdated(SQLiteAsyncConnection connection)
		{
			// Fails before any schema work when no connection is given; the reassignment only
			// exists to host the throw expression.
			connection = connection ?? throw new ArgumentNullException(nameof(connection));

			// A newly created SQLite file reports user_version 0, so it starts at
			// CreateInitialSchema; an existing database resumes after the last step it recorded.
			int version = await connection.ExecuteScalarAsync<int>("PRAGMA user_version").ConfigureAwait(false);
			// The loop variable is the schema version itself: each pass runs
			// MigrationActions[version] and advances it. A database already at or past the array
			// length runs nothing.
			for ( ; version < MigrationActions.Count(); version++)
			{
				try
				{
					// The migrations shown report failure by throwing. A false return is turned
					// into an exception here, so both paths end in the catch below.
					if (!await MigrationActions[version](connection).ConfigureAwait(false))
					{
						throw new Exception($"Unknown migration error, migration function did not throw exception");
					}

					// The version is stored after each successful step rather than once at the
					// end. If step k fails, the stored version stays at k and the next call
					// retries from that step.
					await connection.ExecuteAsync($"PRAGMA user_version = {version + 1}").ConfigureAwait(false);
				}
				catch (Exception e)
				{
					// Wraps every failure, including the false-return case above, with the step it
					// came from. A failure in MigrationActions[4] is reported as V4 to V5, and the
					// original exception is kept as InnerException.
					throw new Exception($"Database migration from V{version} to V{version + 1} failed", e);
				}
			}
		}

		/// <summary>
		/// Initial schema setup from scratch
		/// </summary>
		/// <param name="connection">An open database connection.</param>
		/// <returns>
		/// A boolean as to whether the migration was successful.
		/// </returns>
		public static async Task<bool> CreateInitialSchema(SQLiteAsyncConnection connection)
		{
			// All drops, creates and seed inserts share one transaction, so a failure leaves no
			// table half built.
			await connection.RunInTransactionAsync(c =>
			{
				// Dropping first lets this step run over a database that already holds these
				// tables with user_version still 0.
				c.Execute($"DROP TABLE IF EXISTS {DatabaseConstants.FilterTogglesTable}");
				c.Execute($"DROP TABLE IF EXISTS {DatabaseConstants.FilterInstitutionsTable}");
				c.Execute($"DROP TABLE IF EXISTS {DatabaseConstants.UserPreferencesTable}");
				c.Execute($"DROP TABLE IF EXISTS {DatabaseConstants.FavouriteAtmsTable}");

				// Mobile lives here only until RemoveMobileColumnFromFilterTogglesTable rebuilds
				// the table without it.
				c.Execute($"\r\n" +
				               $"            CREATE TABLE {DatabaseConstants.FilterTogglesTable} (\r\n" +
				               $"                Mobile BOOLEAN NOT NULL DEFAULT 0 CHECK (Mobile IN (0,1)),\r\n" +
				               $"                FiverNotes BOOLEAN NOT NULL DEFAULT 0 CHECK (FiverNotes IN (0,1)),\r\n" +
				               $"                Audio BOOLEAN NOT NULL DEFAULT 0 CHECK (Audio IN (0,1)),\r\n" +
				               $"                PinManagement BOOLEAN NOT NULL DEFAULT 0 CHECK (PinManagement IN (0,1)),\r\n" +
				               $"                Wheelchair BOOLEAN NOT NULL DEFAULT 0 CHECK (Wheelchair IN (0,1)),\r\n" +
				               $"                OnlyFreeToUse BOOLEAN NOT NULL DEFAULT 0 CHECK (OnlyFreeToUse IN (0,1))\r\n" +
				               $"            )");

				// InstitutionName is the primary key that the INSERT OR REPLACE in
				// DatabaseExtensions.Save matches on.
				c.Execute($"\r\n" +
				          $"            CREATE TABLE {DatabaseConstants.FilterInstitutionsTable} (\r\n" +
				          $"                InstitutionName TEXT NOT NULL PRIMARY KEY,\r\n" +
				          $"                WillFilter BOOLEAN NOT NULL DEFAULT 0 CHECK (WillFilter IN (0,1))\r\n" +
				          $"            )");

				// AtmId and Longtitude are the names that CorrectAtmsTableColumns reads when it
				// copies rows into Id and Longitude, so that later SELECT depends on them.
				c.Execute($"\r\n" +
				          $"            CREATE TABLE {DatabaseConstants.FavouriteAtmsTable} (\r\n" +
				          $"                AtmId TEXT NOT NULL PRIMARY KEY,\r\n" +
				          $"                Latitude DOUBLE NOT NULL CHECK (Latitude BETWEEN -90 AND 90),\r\n" +
				          $"                Longtitude DOUBLE NOT NULL CHECK(Longtitude BETWEEN -180 AND 180),\r\n" +
				          $"                Title TEXT NOT NULL,\r\n" +
				          $"                Premises TEXT NOT NULL,\r\n" +
				          $"                Street TEXT NOT NULL,\r\n" +
				          $"                Address TEXT NOT NULL,\r\n" +
				          $"                County TEXT NOT NULL,\r\n" +
				          $"                PostCode TEXT NOT NULL,\r\n" +
				          $"                Town TEXT NOT NULL,\r\n" +
				          $"                Country TEXT NOT NULL,\r\n" +
				          $"                Charge INTEGER NOT NULL,\r\n" +
				          $"                Mobile BOOLEAN NOT NULL CHECK (Mobile IN (0,1)),\r\n" +
				          $"                FiverNotes BOOLEAN NOT NULL CHECK (FiverNotes IN (0,1)),\r\n" +
				          $"                Audio BOOLEAN NOT NULL CHECK (Audio IN (0,1)),\r\n" +
				          $"                DepositCapability INTEGER NOT NULL,\r\n" +
				          $"                DepositDenomination INTEGER NOT NULL,\r\n" +
				          $"                DepositForeignCurrencies BOOLEAN NOT NULL CHECK (DepositForeignCurrencies IN (0,1)),\r\n" +
				          $"                PinManagement BOOLEAN NOT NULL CHECK (PinManagement IN (0,1)),\r\n" +
				          $"                Wheelchair BOOLEAN NOT NULL CHECK (Wheelchair IN (0,1)),\r\n" +
				          $"                LastModified DATETIME NOT NULL,\r\n" +
				          $"                LastNotified DATETIME NOT NULL DEFAULT 0\r\n" +
				          $"            )");

				// Starts with DistanceUnits as its only column and primary key; the other settings
				// columns are added by later migrations.
				c.Execute($"\r\n" +
				          $"            CREATE TABLE {DatabaseConstants.UserPreferencesTable} (\r\n" +
				          $"                DistanceUnits TEXT NOT NULL PRIMARY KEY\r\n" +
				          $"            )");

				// Seeds the single rows that ValidateRecords and the Save methods expect; the
				// toggles take their column defaults.
				c.Execute($"INSERT INTO {DatabaseConstants.FilterTogglesTable} DEFAULT VALUES");
				// The VALUES list names no columns, so it must match the one-column table created
				// just above. ValidateRecords names DistanceUnits explicitly because more columns
				// exist by the time it runs.
				c.Execute($"INSERT INTO {DatabaseConstants.UserPreferencesTable} VALUES ('Miles')");

			}).ConfigureAwait(false);
			// Returns true unconditionally; any failure reaches UpdateIfOutdated as an exception
			// from the transaction instead.
			return true;
		}

		/// <summary>
		/// Migration add column to preferences table to track whether notifications are wanted for favourited ATMs on location change
		/// </summary>
		/// <param name="connection">An open database connection.</param>
		/// <returns>
		/// A boolean as to whether the migration was successful.
		/// </returns>
		public static async Task<bool> CreateGeofenceColumnInPreferences(SQLiteAsyncConnection connection)
		{
			// SQLite accepts ADD COLUMN with NOT NULL only when a non-NULL default is given. The
			// default of 1 is also what the existing preferences row receives.
			await connection.ExecuteAsync($"ALTER TABLE {DatabaseConstants.UserPreferencesTable} ADD COLUMN FavouriteATMAlerts INTEGER NOT NULL CHECK (FavouriteATMAlerts IN (0,1)) DEFAULT 1")
				.ConfigureAwait(false);
			return true;
		}

        /// <summary>
        /// Migration add column to preferences table to track whether iOS users want to force use of Google Maps
        /// instead of the OS integrated Apple maps.
        /// </summary>
        /// <param name="connection">An open database connection.</param>
        /// <returns>
        /// A boolean as to whether the migration was successful.
        /// </returns>
        public static async Task<bool> CreateGoogleMapColumnInPreferences(SQLiteAsyncConnection connection)
        {
            // The existing preference row takes the DEFAULT false value;
            // Save(AtmSettingsViewModel) later writes this column directly.
            await connection.ExecuteAsync($"ALTER TABLE {DatabaseConstants.UserPreferencesTable} ADD COLUMN UseGoogleMapsOnIos BOOLEAN NOT NULL CHECK (UseGoogleMapsOnIos IN (0,1)) DEFAULT false")
                .ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Migration add column to preferences table to track whether tutorial has 
        /// been presented.
        /// </summary>
        /// <param name="connection">An open database connection.</param>
        /// <returns>
        /// A boolean as to whether the migration was successful.
        /// </returns>
        public static async Task<bool> CreateTutorialStateColumnInPreferences(SQLiteAsyncConnection connection)
        {
            // Same pattern as the Google Maps column. ClearTutorialStateColumnInPreferences and
            // SetQuickStartToShowAfterUpdate later reset this column to 0.
            await connection.ExecuteAsync($"ALTER TABLE {DatabaseConstants.UserPreferencesTable} ADD COLUMN HasPresentedTutorial BOOLEAN NOT NULL CHECK (HasPresentedTutorial IN (0,1)) DEFAULT false")
                .ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Migration to correct the naming of the favourite ATMs table columns
        /// </summary>
        /// <param name="connection">An open database connection.</param>
        /// <returns>
        /// A boolean as to whether the migration was successful.
        /// </returns>
        public static async Task<bool> CorrectAtmsTableColumns(SQLiteAsyncConnection connection)
        {
	        // Rebuilds the favourites table in one transaction: it renames the old table aside,
	        // creates the corrected one under the original name, copies the rows across and drops
	        // the old copy. A failure at any point rolls back to the original table.
	        await connection.RunInTransactionAsync(c =>
	        {
		        #region Rename exisitng temp table

		        // Temp_Atms must not already exist or the rename fails. Every rebuild in this file
		        // drops it before its transaction ends, which frees the name for the next one.
		        c.Execute($"ALTER TABLE {DatabaseConstants.FavouriteAtmsTable} RENAME TO Temp_Atms");

		        #endregion

		        #region Re-create atms table
		        // Same columns and checks as before, with AtmId renamed to Id and Longtitude
		        // spelled Longitude.
		        c.Execute($"\r\n" +
		                       $"                CREATE TABLE {DatabaseConstants.FavouriteAtmsTable} (\r\n" +
		                       $"                    Id TEXT NOT NULL PRIMARY KEY,\r\n" +
		                       $"                    Latitude DOUBLE NOT NULL CHECK (Latitude BETWEEN -90 AND 90),\r\n" +
		                       $"                    Longitude DOUBLE NOT NULL CHECK (Longitude BETWEEN -180 AND 180),\r\n" +
		                       $"                    Title TEXT NOT NULL,\r\n" +
		                       $"                    Premises TEXT NOT NULL,\r\n" +
		                       $"                    Street TEXT NOT NULL,\r\n" +
		                       $"                    Address TEXT NOT NULL,\r\n" +
		                       $"                    County TEXT NOT NULL,\r\n" +
		                       $"                    PostCode TEXT NOT NULL,\r\n" +
		                       $"                    Town TEXT NOT NULL,\r\n" +
		                       $"                    Country TEXT NOT NULL,\r\n" +
		                       $"                    Charge INTEGER NOT NULL,\r\n" +
		                       $"                    Mobile BOOLEAN NOT NULL CHECK (Mobile IN (0,1)),\r\n" +
		                       $"                    FiverNotes BOOLEAN NOT NULL CHECK (FiverNotes IN (0,1)),\r\n" +
		                       $"                    Audio BOOLEAN NOT NULL CHECK (Audio IN (0,1)),\r\n" +
		                       $"                    DepositCapability INTEGER NOT NULL,\r\n" +
		                       $"                    DepositDenomination INTEGER NOT NULL,\r\n" +
		                       $"                    DepositForeignCurrencies BOOLEAN NOT NULL CHECK (DepositForeignCurrencies IN (0,1)),\r\n" +
		                       $"                    PinManagement BOOLEAN NOT NULL CHECK (PinManagement IN (0,1)),\r\n" +
		                       $"                    Wheelchair BOOLEAN NOT NULL CHECK (Wheelchair IN (0,1)),\r\n" +
		                       $"                    LastModified DATETIME NOT NULL,\r\n" +
		                       $"                    LastNotified DATETIME NOT NULL DEFAULT 0\r\n" +
		                       $"                )");

                #endregion

                #region Insert data from temp table and remove

                // The two column lists pair by position, not by name: ATMId feeds Id and
                // Longtitude feeds Longitude. ATMId finds the AtmId column because SQLite matches
                // column names without regard to case.
                c.Execute($"INSERT INTO {DatabaseConstants.FavouriteAtmsTable} (\r\n" +
                               $"                    Id,\r\n" +
                               $"                    Latitude,\r\n" +
                               $"                    Longitude,\r\n" +
                               $"                    Title,\r\n" +
                               $"                    Premises,\r\n" +
                               $"                    Street,\r\n" +
                               $"                    Address,\r\n" +
                               $"                    County,\r\n" +
                               $"                    PostCode,\r\n" +
                               $"                    Town,\r\n" +
                               $"                    Country,\r\n" +
                               $"                    Charge,\r\n" +
                               $"                    Mobile,\r\n" +
                               $"                    FiverNotes,\r\n" +
                               $"                    Audio,\r\n" +
                               $"                    DepositCapability,\r\n" +
                               $"                    DepositDenomination,\r\n" +
                               $"                    DepositForeignCurrencies,\r\n" +
                               $"                    PinManagement,\r\n" +
                               $"                    Wheelchair,\r\n" +
                               $"                    LastModified,\r\n" +
                               $"                    LastNotified\r\n" +
                               $"                ) SELECT \r\n" +
                               $"                    ATMId,\r\n" +
                               $"                    Latitude,\r\n" +
                               $"                    Longtitude,\r\n" +
                               $"                    Title,\r\n" +
                               $"                    Premises,\r\n" +
                               $"                    Street,\r\n" +
                               $"                    Address,\r\n" +
                               $"                    County,\r\n" +
                               $"                    PostCode,\r\n" +
                               $"                    Town,\r\n" +
                               $"                    Country,\r\n" +
                               $"                    Charge,\r\n" +
                               $"                    Mobile,\r\n" +
                               $"                    FiverNotes,\r\n" +
                               $"                    Audio,\r\n" +
                               $"                    DepositCapability,\r\n" +
                               $"                    DepositDenomination,\r\n" +
                               $"                    DepositForeignCurrencies,\r\n" +
                               $"                    PinManagement,\r\n" +
                               $"                    Wheelchair,\r\n" +
                               $"                    LastModified,\r\n" +
                               $"                    LastNotified\r\n" +
                               $"                FROM Temp_Atms\r\n                " );

				// The old copy is dropped only after the insert has succeeded, so the source rows
				// exist for the whole copy.
				c.Execute($"DROP TABLE Temp_Atms");

                #endregion
			});

            return true;
        }

        /// <summary>
        /// Migration to add Post Offices and Post Office Opening Hours
        /// tables to track favourited post offices and allow for notifications
        /// </summary>
        public static async Task<bool> CreatePostOfficesTables(SQLiteAsyncConnection connection)
        {
	        // Both tables are created in one transaction, so a failure leaves neither behind.
	        await connection.RunInTransactionAsync(c =>
	        {
		        // Uses the same latitude and longitude range checks as the favourite ATMs table,
		        // with the address held in five separate text columns.
		        c.Execute($"\r\n" +
		                       $"                CREATE TABLE {DatabaseConstants.FavouritePostOfficesTable} (\r\n" +
		                       $"                    Id TEXT NOT NULL PRIMARY KEY,\r\n" +
		                       $"                    Latitude DOUBLE NOT NULL CHECK (Latitude BETWEEN -90 AND 90),\r\n" +
		                       $"                    Longitude DOUBLE NOT NULL CHECK(Longitude BETWEEN -180 AND 180),\r\n" +
		                       $"                    Address1 TEXT NOT NULL,\r\n" +
		                       $"                    Address2 TEXT NOT NULL,\r\n" +
		                       $"                    Address3 TEXT NOT NULL,\r\n" +
		                       $"                    Address4 TEXT NOT NULL,\r\n" +
		                       $"                    Address5 TEXT NOT NULL,\r\n" +
		                       $"                    PostCode TEXT NOT NULL,\r\n" +
		                       $"                    LocationName TEXT NOT NULL,\r\n" +
		                       $"                    LastModified DATETIME NOT NULL,\r\n" +
		                       $"                    LastNotified DATETIME NOT NULL DEFAULT 0\r\n" +
		                       $"                )");

		        // The composite key allows one row per post office per DayIndex. AmTo and PmFrom
		        // are the only hour columns that accept NULL. The ON DELETE and ON UPDATE cascades
		        // take effect only on connections where SQLite foreign key enforcement is switched
		        // on.
		        c.Execute($"\r\n" +
		                       $"                CREATE TABLE {DatabaseConstants.PostOfficeOpeningHoursTable} (\r\n" +
		                       $"                    PostOfficeId TEXT NOT NULL,\r\n" +
		                       $"                    DayIndex INTEGER NOT NULL,\r\n" +
		                       $"                    AmFrom INTEGER NOT NULL,\r\n" +
		                       $"                    AmTo INTEGER NULL,\r\n" +
		                       $"                    PmFrom INTEGER NULL,\r\n" +
		                       $"                    PmTo INTEGER NOT NULL,\r\n" +
		                       $"                    PRIMARY KEY (PostOfficeId, DayIndex),\r\n" +
		                       $"                    FOREIGN KEY (PostOfficeId)\r\n" +
		                       $"                        REFERENCES {DatabaseConstants.FavouritePostOfficesTable}(Id)\r\n" +
		                       $"                        ON DELETE CASCADE\r\n" +
		                       $"                        ON UPDATE CASCADE\r\n" +
		                       $"                )");

	        });

            return true;
        }

        /// <summary>
        /// Add toggle to filter toggles table to persist user filter selection
        /// for including post offices.
        /// </summary>
        public static async Task<bool> CreateIncludePostOfficesColumnInFilterToggles(SQLiteAsyncConnection connection)
        {
            // The single ALTER runs inside a transaction; its DEFAULT 1 sets IncludePostOffices to
            // 1 on the existing toggle row.
            await connection.RunInTransactionAsync(c =>
            {
                c.Execute(
                    $"ALTER TABLE {DatabaseConstants.FilterTogglesTable} ADD COLUMN IncludePostOffices BOOLEAN NOT NULL CHECK (IncludePostOffices IN (0,1)) DEFAULT 1");
            });

            return true;
        }

        /// <summary>
        /// Migration to remove Mobile column from Atms table as no longer required.
        /// </summary>
        public static async Task<bool> RemoveMobileColumnFromFavouriteAtmsTable(SQLiteAsyncConnection connection)
        {
            // Same rename, create, copy and drop sequence as CorrectAtmsTableColumns, this time to
            // leave the Mobile column out.
            await connection.RunInTransactionAsync(c =>
            {
                #region Rename exisitng temp table

                c.Execute($"ALTER TABLE {DatabaseConstants.FavouriteAtmsTable} RENAME TO Temp_Atms");

                #endregion

                #region Re-create atms table
                // Matches the table CorrectAtmsTableColumns built, minus Mobile.
                c.Execute($"\r\n" +
                               $"                CREATE TABLE {DatabaseConstants.FavouriteAtmsTable} (\r\n" +
                               $"                    Id TEXT NOT NULL PRIMARY KEY,\r\n" +
                               $"                    Latitude DOUBLE NOT NULL CHECK (Latitude BETWEEN -90 AND 90),\r\n" +
                               $"                    Longitude DOUBLE NOT NULL CHECK (Longitude BETWEEN -180 AND 180),\r\n" +
                               $"                    Title TEXT NOT NULL,\r\n" +
                               $"                    Premises TEXT NOT NULL,\r\n" +
                               $"                    Street TEXT NOT NULL,\r\n" +
                               $"                    Address TEXT NOT NULL,\r\n" +
                               $"                    County TEXT NOT NULL,\r\n" +
                               $"                    PostCode TEXT NOT NULL,\r\n" +
                               $"                    Town TEXT NOT NULL,\r\n" +
                               $"                    Country TEXT NOT NULL,\r\n" +
                               $"                    Charge INTEGER NOT NULL,\r\n" +
                               $"                    FiverNotes BOOLEAN NOT NULL CHECK (FiverNotes IN (0,1)),\r\n" +
                               $"                    Audio BOOLEAN NOT NULL CHECK (Audio IN (0,1)),\r\n" +
                               $"                    DepositCapability INTEGER NOT NULL,\r\n" +
                               $"                    DepositDenomination INTEGER NOT NULL,\r\n" +
                               $"                    DepositForeignCurrencies BOOLEAN NOT NULL CHECK (DepositForeignCurrencies IN (0,1)),\r\n" +
                               $"                    PinManagement BOOLEAN NOT NULL CHECK (PinManagement IN (0,1)),\r\n" +
                               $"                    Wheelchair BOOLEAN NOT NULL CHECK (Wheelchair IN (0,1)),\r\n" +
                               $"                    LastModified DATETIME NOT NULL,\r\n" +
                               $"                    LastNotified DATETIME NOT NULL DEFAULT 0\r\n" +
                               $"                )");

                #endregion

                #region Insert data from temp table and remove

                // Both lists omit Mobile and otherwise match column for column, because the source
                // already uses the corrected names Id and Longitude.
                c.Execute($"INSERT INTO {DatabaseConstants.FavouriteAtmsTable} (\r\n" +
                          $"                    Id,\r\n" +
                          $"                    Latitude,\r\n" +
                          $"                    Longitude,\r\n" +
                          $"                    Title,\r\n" +
                          $"                    Premises,\r\n" +
                          $"                    Street,\r\n" +
                          $"                    Address,\r\n" +
                          $"                    County,\r\n" +
                          $"                    PostCode,\r\n" +
                          $"                    Town,\r\n" +
                          $"                    Country,\r\n" +
                          $"                    Charge,\r\n" +
                          $"                    FiverNotes,\r\n" +
                          $"                    Audio,\r\n" +
                          $"                    DepositCapability,\r\n" +
                          $"                    DepositDenomination,\r\n" +
                          $"                    DepositForeignCurrencies,\r\n" +
                          $"                    PinManagement,\r\n" +
                          $"                    Wheelchair,\r\n" +
                          $"                    LastModified,\r\n" +
                          $"                    LastNotified\r\n" +
                          $"                ) SELECT \r\n" +
                          $"                    Id,\r\n" +
                          $"                    Latitude,\r\n" +
                          $"                    Longitude,\r\n" +
                          $"                    Title,\r\n" +
                          $"                    Premises,\r\n" +
                          $"                    Street,\r\n" +
                          $"                    Address,\r\n" +
                          $"                    County,\r\n" +
                          $"                    PostCode,\r\n" +
                          $"                    Town,\r\n" +
                          $"                    Country,\r\n" +
                          $"                    Charge,\r\n" +
                          $"                    FiverNotes,\r\n" +
                          $"                    Audio,\r\n" +
                          $"                    DepositCapability,\r\n" +
                          $"                    DepositDenomination,\r\n" +
                          $"                    DepositForeignCurrencies,\r\n" +
                          $"                    PinManagement,\r\n" +
                          $"                    Wheelchair,\r\n" +
                          $"                    LastModified,\r\n" +
                          $"                    LastNotified\r\n" +
                          $"                FROM Temp_Atms\r\n                ");

                // The Mobile values go away here along with the rest of the old copy.
                c.Execute($"DROP TABLE Temp_Atms");

                #endregion
            });

            return true;
        }

        /// <summary>
        /// Migration to remove Mobile column from FilterToggles table.
        /// </summary>
        public static async Task<bool> RemoveMobileColumnFromFilterTogglesTable(SQLiteAsyncConnection connection)
        {
            // Rebuilds the toggles table through Temp_FilterToggles in one transaction. It runs
            // before CreateIncludeCashbackAtTillColumnInTogglesTable in MigrationActions. Any
            // column present at this point but not listed in the new schema would be lost by the
            // rebuild.
            await connection.RunInTransactionAsync(c =>
            {
                #region Rename exisitng temp table

                c.Execute($"ALTER TABLE {DatabaseConstants.FilterTogglesTable} RENAME TO Temp_FilterToggles");

                #endregion

                #region Re-create FilterToggles table
                // Restates every surviving column with its default, including IncludePostOffices
                // at 1, because the new table gets only the definitions written here.
                c.Execute($"\r\n" +
                          $"                CREATE TABLE {DatabaseConstants.FilterTogglesTable} (\r\n" +
                          $"                    FiverNotes BOOLEAN NOT NULL DEFAULT 0 CHECK (FiverNotes IN (0,1)),\r\n" +
                          $"                    Audio BOOLEAN NOT NULL DEFAULT 0 CHECK (Audio IN (0,1)),\r\n" +
                          $"                    PinManagement BOOLEAN NOT NULL DEFAULT 0 CHECK (PinManagement IN (0,1)),\r\n" +
                          $"                    Wheelchair BOOLEAN NOT NULL DEFAULT 0 CHECK (Wheelchair IN (0,1)),\r\n" +
                          $"                    OnlyFreeToUse BOOLEAN NOT NULL DEFAULT 0 CHECK (OnlyFreeToUse IN (0,1)),\r\n" +
                          $"                    IncludePostOffices BOOLEAN NOT NULL DEFAULT 1 CHECK (IncludePostOffices IN (0,1))\r\n" +
                          $"                )");

                #endregion

                #region Insert data from temp table and remove

                // Copies every row of the old table, so any surplus rows survive until
                // ValidateRecords trims them.
                c.Execute($"INSERT INTO {DatabaseConstants.FilterTogglesTable} (\r\n" +
                          $"                    FiverNotes,\r\n" +
                          $"                    Audio,\r\n" +
                          $"                    PinManagement,\r\n" +
                          $"                    Wheelchair,\r\n" +
                          $"                    OnlyFreeToUse,\r\n" +
                          $"                    IncludePostOffices\r\n" +
                          $"                ) SELECT \r\n" +
                          $"                    FiverNotes,\r\n" +
                          $"                    Audio,\r\n" +
                          $"                    PinManagement,\r\n" +
                          $"                    Wheelchair,\r\n" +
                          $"                    OnlyFreeToUse,\r\n" +
                          $"                    IncludePostOffices\r\n" +
                          $"                FROM Temp_FilterToggles\r\n                ");

                // The temporary copy is removed inside the same transaction, so a later rebuild
                // can reuse the name.
                c.Execute($"DROP TABLE Temp_FilterToggles");

                #endregion
            });

            return true;
        }

        /// <summary>
        /// Migration to clear tutorial state column so that all new content is shown
        /// regardless if the user had already seen it.
        /// </summary>
        public static async Task<bool> ClearTutorialStateColumnInPreferences(SQLiteAsyncConnection connection)
        {
            // With no WHERE clause, the flag is set to 0 on every preferences row.
            await connection.RunInTransactionAsync(c =>
            {
                c.Execute($"UPDATE {DatabaseConstants.UserPreferencesTable} SET HasPresentedTutorial = 0");
            });

            return true;
        }

        /// <summary>
        /// Rebuilds the favourites table through Temp_Atms to add a Type column between Longitude
        /// and Title, using the same rename, create, copy and drop sequence as the earlier
        /// rebuilds.
        /// </summary>
        public static async Task<bool> AddCashbackAtmType(SQLiteAsyncConnection connection)
        {
			await connection.RunInTransactionAsync(c =>
            {
	            #region Rename existing temp table
				c.Execute($"ALTER TABLE {DatabaseConstants.FavouriteAtmsTable} RENAME TO Temp_Atms");
                #endregion

                #region Re-create Atms table
                // Type is the only new column and is NOT NULL with a default of 'ATM', which the
                // copy below relies on.
                c.Execute($"\r\n" +
                          $"                CREATE TABLE {DatabaseConstants.FavouriteAtmsTable} (\r\n" +
                          $"                    Id TEXT NOT NULL PRIMARY KEY,\r\n" +
                          $"                    Latitude DOUBLE NOT NULL CHECK (Latitude BETWEEN -90 AND 90),\r\n" +
                          $"                    Longitude DOUBLE NOT NULL CHECK (Longitude BETWEEN -180 AND 180),\r\n" +
                          $"					Type TEXT NOT NULL DEFAULT 'ATM',\r\n" +
                          $"                    Title TEXT NOT NULL,\r\n" +
                          $"                    Premises TEXT NOT NULL,\r\n" +
                          $"                    Street TEXT NOT NULL,\r\n" +
                          $"                    Address TEXT NOT NULL,\r\n" +
                          $"                    County TEXT NOT NULL,\r\n" +
                          $"                    PostCode TEXT NOT NULL,\r\n" +
                          $"                    Town TEXT NOT NULL,\r\n" +
                          $"                    Country TEXT NOT NULL,\r\n" +
                          $"                    Charge INTEGER NOT NULL,\r\n" +
                          $"                    FiverNotes BOOLEAN NOT NULL CHECK (FiverNotes IN (0,1)),\r\n" +
                          $"                    Audio BOOLEAN NOT NULL CHECK (Audio IN (0,1)),\r\n" +
                          $"                    DepositCapability INTEGER NOT NULL,\r\n" +
                          $"                    DepositDenomination INTEGER NOT NULL,\r\n" +
                          $"                    DepositForeignCurrencies BOOLEAN NOT NULL CHECK (DepositForeignCurrencies IN (0,1)),\r\n" +
                          $"                    PinManagement BOOLEAN NOT NULL CHECK (PinManagement IN (0,1)),\r\n" +
                          $"                    Wheelchair BOOLEAN NOT NULL CHECK (Wheelchair IN (0,1)),\r\n" +
                          $"                    LastModified DATETIME NOT NULL,\r\n" +
                          $"                    LastNotified DATETIME NOT NULL DEFAULT 0\r\n" +
                          $"                )");
                #endregion

                #region Restore data
				// The copy does not list Type, so every favourite saved before this migration gets
				// the default 'ATM'.
				c.Execute($"INSERT INTO {DatabaseConstants.FavouriteAtmsTable} (\r\n" +
			              $"                    Id,\r\n" +
			              $"                    Latitude,\r\n" +
			              $"                    Longitude,\r\n" +
			              $"                    Title,\r\n" +
			              $"                    Premises,\r\n" +
			              $"                    Street,\r\n" +
			              $"                    Address,\r\n" +
			              $"                    County,\r\n" +
			              $"                    PostCode,\r\n" +
			              $"                    Town,\r\n" +
			              $"                    Country,\r\n" +
			              $"                    Charge,\r\n" +
			              $"                    FiverNotes,\r\n" +
			              $"                    Audio,\r\n" +
			              $"                    DepositCapability,\r\n" +
			              $"                    DepositDenomination,\r\n" +
			              $"                    DepositForeignCurrencies,\r\n" +
			              $"                    PinManagement,\r\n" +
			              $"                    Wheelchair,\r\n" +
			              $"                    LastModified,\r\n" +
			              $"                    LastNotified\r\n" +
			              $"                ) SELECT \r\n" +
			              $"                    Id,\r\n" +
			              $"                    Latitude,\r\n" +
			              $"                    Longitude,\r\n" +
			              $"                    Title,\r\n" +
			              $"                    Premises,\r\n" +
			              $"                    Street,\r\n" +
			              $"                    Address,\r\n" +
			              $"                    County,\r\n" +
			              $"                    PostCode,\r\n" +
			              $"                    Town,\r\n" +
			              $"                    Country,\r\n" +
			              $"                    Charge,\r\n" +
			              $"                    FiverNotes,\r\n" +
			              $"                    Audio,\r\n" +
			              $"                    DepositCapability,\r\n" +
			              $"                    DepositDenomination,\r\n" +
			              $"                    DepositForeignCurrencies,\r\n" +
			              $"                    PinManagement,\r\n" +
			              $"                    Wheelchair,\r\n" +
			              $"                    LastModified,\r\n" +
			              $"                    LastNotified\r\n" +
			              $"                FROM Temp_Atms\r\n                ");
				#endregion

				// Dropped last, as in the other rebuilds, which frees the name Temp_Atms for any
				// later rebuild.
				c.Execute($"DROP TABLE Temp_Atms");
			});

			return true;
        }

		/// <summary>
		/// Added after the Mobile rebuild of the toggles table, so that rebuild cannot drop it.
		/// DEFAULT 1 turns it on for the existing toggle row, the same value a DEFAULT VALUES
		/// insert in ValidateRecords gives.
		/// </summary>
		public static async Task<bool> CreateIncludeCashbackAtTillColumnInTogglesTable(SQLiteAsyncConnection connection)
		{
			await connection.ExecuteAsync($"ALTER TABLE {DatabaseConstants.FilterTogglesTable} ADD COLUMN IncludeCashbackAtTheTill BOOLEAN NOT NULL CHECK (IncludeCashbackAtTheTill IN (0,1)) DEFAULT 1")
				.ConfigureAwait(false);
			return true;
		}

		/// <summary>
		/// Makes no change but still fills MigrationActions[12], so UpdateIfOutdated moves
		/// user_version from 12 to 13 without touching the schema. Removing it would shift every
		/// later entry down by one index.
		/// </summary>
		public static async Task<bool> SpacerForSetQuickStart(SQLiteAsyncConnection connection)
		{
			return true;
		}

		/// <summary>
		/// Runs as MigrationActions[13] and resets HasPresentedTutorial to 0 on every preferences
		/// row. This happens even where ClearTutorialStateColumnInPreferences already did so at
		/// step 9. Afterwards the database is at version 14.
		/// </summary>
		public static async Task<bool> SetQuickStartToShowAfterUpdate(SQLiteAsyncConnection connection)
		{
			await connection.ExecuteAsync($"UPDATE {DatabaseConstants.UserPreferencesTable} SET HasPresentedTutorial = 0").ConfigureAwait(false);

			return true;
		}
	}
}
