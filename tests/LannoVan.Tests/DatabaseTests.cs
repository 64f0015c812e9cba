/*
 * Runs DatabaseInitializer against a new SQLite file in each test. UpdateIfOutdated applies the
 * migrations, and ValidateRecords leaves exactly one row in the filter and settings tables. xUnit
 * creates a new instance for each test, so every test gets its own GUID-named path. Dispose resets
 * the async connection pool before deleting the file, so no pooled connection still has it open.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LannoVan.Core.Database;
using SQLite;
using Xunit;

namespace LannoVan.Tests
{
    public class DatabaseTests : IDisposable
    {
        readonly string path = Path.Combine(Path.GetTempPath(), "lannovan-" + Guid.NewGuid() + ".db3");

        public void Dispose()
        {
            // Must come before File.Delete, or a pooled open connection can keep the file in use.
            SQLiteAsyncConnection.ResetPool();
            File.Delete(path);
        }

        [Fact]
        public async Task AnEmptyDatabaseIsMigratedToTheLatestSchemaWithOneRowOfDefaults()
        {
            var connection = new SQLiteAsyncConnection(path);

            await DatabaseInitializer.UpdateIfOutdated(connection);
            await DatabaseInitializer.ValidateRecords(connection);

            // user_version equals the number of migration actions, and the migrations table holds
            // one row per action. For example, 5 actions give version 5 and 5 rows.
            Assert.Equal(DatabaseInitializer.MigrationActions.Length, await connection.ExecuteScalarAsync<int>("PRAGMA user_version"));
            Assert.Equal(DatabaseInitializer.MigrationActions.Length, await connection.ExecuteScalarAsync<int>($"SELECT COUNT(1) FROM {DatabaseConstants.MigrationsTable}"));
            Assert.Equal(1, await connection.ExecuteScalarAsync<int>($"SELECT COUNT(1) FROM {DatabaseConstants.FilterTogglesTable}"));
            // The single filter row starts with IncludeAtms on and OnlyFreeToUse off.
            Assert.Equal(1, await connection.ExecuteScalarAsync<int>($"SELECT IncludeAtms FROM {DatabaseConstants.FilterTogglesTable}"));
            Assert.Equal(0, await connection.ExecuteScalarAsync<int>($"SELECT OnlyFreeToUse FROM {DatabaseConstants.FilterTogglesTable}"));
            Assert.Equal("Miles", await connection.ExecuteScalarAsync<string>($"SELECT DistanceUnits FROM {DatabaseConstants.UserPreferencesTable}"));

            // A second run finds nothing left to do.
            await DatabaseInitializer.UpdateIfOutdated(connection);
            // Running again adds no migration rows, so applied actions are not repeated.
            Assert.Equal(DatabaseInitializer.MigrationActions.Length, await connection.ExecuteScalarAsync<int>($"SELECT COUNT(1) FROM {DatabaseConstants.MigrationsTable}"));
        }

        [Fact]
        public async Task ExtraFilterAndSettingsRowsAreTrimmedToOneAndAMissingSettingsRowIsPutBack()
        {
            var connection = new SQLiteAsyncConnection(path);
            await DatabaseInitializer.UpdateIfOutdated(connection);
            await DatabaseInitializer.ValidateRecords(connection);
            // Two extra filter rows and a second settings row give ValidateRecords duplicates to
            // trim.
            await connection.ExecuteAsync($"INSERT INTO {DatabaseConstants.FilterTogglesTable} DEFAULT VALUES");
            await connection.ExecuteAsync($"INSERT INTO {DatabaseConstants.FilterTogglesTable} DEFAULT VALUES");
            await connection.ExecuteAsync($"INSERT INTO {DatabaseConstants.UserPreferencesTable} (DistanceUnits) VALUES (?)", "Kilometers");

            await DatabaseInitializer.ValidateRecords(connection);

            Assert.Equal(1, await connection.ExecuteScalarAsync<int>($"SELECT COUNT(1) FROM {DatabaseConstants.FilterTogglesTable}"));
            // One settings row is left, though the test does not check which one.
            Assert.Equal(1, await connection.ExecuteScalarAsync<int>($"SELECT COUNT(1) FROM {DatabaseConstants.UserPreferencesTable}"));

            // An empty settings table gets a row of defaults in all the columns the migrations added.
            await connection.ExecuteAsync($"DELETE FROM {DatabaseConstants.UserPreferencesTable}");
            await DatabaseInitializer.ValidateRecords(connection);

            Assert.Equal("Miles", await connection.ExecuteScalarAsync<string>($"SELECT DistanceUnits FROM {DatabaseConstants.UserPreferencesTable}"));
            // FavouriteATMAlerts, a column added by a migration, is expected to default to on (1).
            Assert.Equal(1, await connection.ExecuteScalarAsync<int>($"SELECT FavouriteATMAlerts FROM {DatabaseConstants.UserPreferencesTable}"));
        }
    }
}
