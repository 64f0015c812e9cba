/*
 * Writes the state of the ATM search filter screen and the settings screen back to SQLite through
 * two extension methods on SQLiteAsyncConnection. Neither UPDATE has a WHERE clause, so each one
 * sets every row of its table. They rely on the filter toggles table and the preferences table
 * each holding a single row, which DatabaseInitializer.ValidateRecords enforces. The filter save
 * also upserts one row per institution in the same transaction.
 */
using System;
using System.Threading.Tasks;
using LannoVan.ViewModels;
using SQLite;

namespace LannoVan.Database
{
    /// <summary>
    /// Extension methods, so callers write connection.Save(viewModel) and the compiler picks the
    /// overload from the view model's type.
    /// </summary>
    public static class DatabaseExtensions
    {
		public static async Task Save(this SQLiteAsyncConnection connection, AtmAdvancedSearchViewModel viewModel)
		{
			// Runs the toggle update and every institution upsert in one transaction on the
			// synchronous connection c.
			await connection.RunInTransactionAsync(c =>
			{
				try
				{
					// Values bind to the ? placeholders by position, so the seven arguments must
					// stay in the same order as the column list.
					c.Execute($"UPDATE {DatabaseConstants.FilterTogglesTable} SET" +
							    $"\r\n                    FiverNotes = ?," +
							    $"\r\n                    Audio = ?," +
							    $"\r\n                    PinManagement = ?," +
							    $"\r\n                    Wheelchair = ?," +
							    $"\r\n                    OnlyFreeToUse = ?," +
                                $"\r\n                    IncludePostOffices = ?," +
                                $"\r\n                    IncludeCashbackAtTheTill = ? ",
						viewModel.FiverNotes,
						viewModel.Audio,
						viewModel.PinManagement,
						viewModel.Wheelchair,
						viewModel.OnlyFreeToUse,
                        viewModel.IncludePostOffices,
                        viewModel.IncludeCashbackAtTheTill);

					// InstitutionName is the table's primary key, so INSERT OR REPLACE overwrites
					// WillFilter for a name already stored and adds a row for a new one. Names
					// missing from InstitutionList keep their stored rows.
					foreach (InstitutionListItemViewModel item in viewModel.InstitutionList)
					{
						c.Execute($"INSERT OR REPLACE INTO {DatabaseConstants.FilterInstitutionsTable} (\r\n" +
						          $"                        InstitutionName,\r\n" +
						          $"                        WillFilter\r\n" +
						          $"                    ) VALUES (?, ?)",
							item.InstitutionName,
							item.WillFilter);
					}

				}
				catch (SQLiteException)
				{
					// A SQLiteException from any statement stops the remaining upserts and is not
					// passed on, so the returned task still completes normally.
					return;
				}

			}).ConfigureAwait(false);
		}

		public static async Task Save(this SQLiteAsyncConnection connection, AtmSettingsViewModel viewModel)
		{
			// Overwrites the four settings columns on every preferences row; all columns except
			// DistanceUnits exist only after the matching migrations in DatabaseInitializer have
			// run.
			await connection.ExecuteAsync($"UPDATE {DatabaseConstants.UserPreferencesTable} SET" +
			                              $"\r\n\t\t\t\t\tDistanceUnits = ?," +
			                              $"\r\n\t\t\t\t\tFavouriteATMAlerts = ?," +
			                              $"\r\n                    UseGoogleMapsOnIos = ?," +
			                              $"\r\n                    HasPresentedTutorial = ?", viewModel.DistanceUnits, viewModel.FavouriteATMAlerts, viewModel.UseGoogleMapsOnIos, viewModel.HasPresentedTutorial).ConfigureAwait(false);
		}
	}
}
