/*
 * Writes two view models into the local SQLite database as extension methods on
 * SQLiteAsyncConnection. One Save overwrites the filter toggle columns and upserts each
 * institution's filter flag, all inside one transaction. The other overwrites the user preference
 * columns in a single statement. Both pass their work to MainThread.InvokeOnMainThreadAsync and
 * await it, so the caller's task completes only after the writes finish.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using LannoVan.Core.Helpers;
using LannoVan.Core.ViewModels;
using SQLite;

namespace LannoVan.Core.Database
{
    public static class DatabaseExtensions
    {
        public static async Task Save(this SQLiteAsyncConnection connection, AtmAdvancedSearchViewModel viewModel)
        {
            // The transaction callback runs synchronously on connection c. Every statement below
            // uses c, so they all share the one transaction. Values are bound to the ?
            // placeholders in the order the arguments are listed after the SQL.
            await MainThread.InvokeOnMainThreadAsync(async () => await connection.RunInTransactionAsync((c) =>
            {
                try
                {

                    // The UPDATE has no WHERE clause, so it writes the same eighteen flag values
                    // into every row of the filter toggles table. The argument list must stay in
                    // the same order as the column list.
                    c.Execute($@"UPDATE {DatabaseConstants.FilterTogglesTable} SET
                                Coins = ?,
                                FiverNotes = ?,
                                Notes = ?,
                                DepositNotes = ?,
                                DepositCoins = ?,
                                OnlyFreeToUse = ?,
                                PinManagement = ?,
                                BalanceEnquiry = ?,
                                SomeoneToHelp = ?,
                                Wheelchair = ?,
                                StepFreeAccess = ?,
                                HearingLoop = ?,
                                Audio = ?,

                                IncludeAtms = ?,
                                IncludePostOffices = ?,
                                IncludeCashbackAtTheTill = ? ,
                                IncludeBankingHubs = ?,
                                IncludeJalmelioCashbackPoint = ?",
                                      viewModel.Coins, viewModel.FiverNotes, viewModel.Notes, viewModel.DepositNotes,
                                      viewModel.DepositCoins, viewModel.OnlyFreeToUse, viewModel.PinManagement,
                                      viewModel.BalanceEnquiry, viewModel.SomeoneToHelp,
                                      viewModel.Wheelchair, viewModel.StepFreeAccess,
                                      viewModel.HearingLoop, viewModel.Audio,
                                      viewModel.IncludeAtms, viewModel.IncludePostOffices, viewModel.IncludeCashbackAtTheTill, viewModel.IncludeBankingHubs, viewModel.IncludeJalmelioCashbackPoint);

                    // INSERT OR REPLACE replaces a row that clashes on a unique or primary key
                    // instead of failing. When that key covers InstitutionName, saving the same
                    // institution twice leaves one row holding the latest WillFilter.
                    foreach (var institution in viewModel.InstitutionList)
                    {
                        c.Execute($@"INSERT OR REPLACE INTO {DatabaseConstants.FilterInstitutionsTable} (
                        InstitutionName,
                        WillFilter
                    ) VALUES (?, ?)", institution.InstitutionName, institution.WillFilter);
                    }
                }
                catch (SQLite.SQLiteException ex)
                {
                    // A SQLite error from any statement is logged with its stack trace and not
                    // rethrown. The callback then returns normally, so Save's task does not fault.
                    Helpers.DebugHelpers.L("SQLite Exception: " + ex.Message + "\n" + ex.StackTrace + "\n");
                }
            }).ConfigureAwait(false)).ConfigureAwait(false);
        }

        public static async Task Save(this SQLiteAsyncConnection connection, AtmSettingsViewModel viewModel)
        {
            // Like the filter update, this has no WHERE clause. It sets the six preference columns
            // on every row of the user preferences table, binding values in argument order.
            await MainThread.InvokeOnMainThreadAsync(async () => await connection.ExecuteAsync($@"UPDATE {DatabaseConstants.UserPreferencesTable} SET
					DistanceUnits = ?,
					FavouriteATMAlerts = ?,
                    UseGoogleMapsOnIos = ?,
                    HasPresentedTutorial = ?,
                    HasPresentedDisclosure = ?,
                    HasGrantedPermission = ? ", viewModel.DistanceUnits, viewModel.FavouriteATMAlerts, viewModel.UseGoogleMapsOnIos, viewModel.HasPresentedTutorial, viewModel.HasPresentedDisclosure, viewModel.HasGrantedPermission).ConfigureAwait(false)).ConfigureAwait(false);
        }
    }
}
