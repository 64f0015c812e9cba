/*
 * Keeps the user's favourite locations (ATMs, post offices, banking hubs and cashback points) as
 * one in-memory set and mirrors it to four SQLite tables, plus child tables for opening hours.
 * LoadFromDatabase builds the set from the tables. Add, Remove and Set change it and raise
 * CollectionChanged, which the constructor also relays through MessagingCenter. A caller can pass
 * each change to SaveChangesToDatabase to write just that change, or call SaveToDatabase to write
 * the whole set. UpdateWithRemoteServer replaces entries with fresh server copies and raises a
 * Reset, and PropertyChanged reports whether a server refresh is running or has succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Api.ValueObjects;
using SQLite;
using Xamarin.Forms;
using Xamarin.Essentials;
using LannoVan.Core.Helpers;
using System.Collections.Specialized;
using LannoVan.Core.Metrics;

namespace LannoVan.Core.Database
{
	/// <summary>
	/// Equality between locations comes from LocationEqualityComparer, so "duplicate" and
	/// "contains" below mean equal under that comparer, not the same object reference.
	/// </summary>
	public class FavouritesRepository : INotifyCollectionChanged, INotifyPropertyChanged, IEnumerable<LocationBase>
	{
		/// <summary>
		/// The cap is checked against the whole set, so all four location types share these 20
		/// slots together.
		/// </summary>
		public static readonly int MaxFavouriteAtms = 20;
		/// <summary>
		/// Message name under which every CollectionChanged event args is rebroadcast by the
		/// handler added in the constructor.
		/// </summary>
		public static readonly string MessagingCenter_CollectionChangedName = "FavouritesRepository_CollectionChanged";

		public event NotifyCollectionChangedEventHandler CollectionChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		bool currentlyUpdatingWithServer;
		public bool CurrentlyUpdatingWithServer
		{
			get => this.currentlyUpdatingWithServer;
			// The early return means PropertyChanged fires only on a real change, so setting true
			// twice raises one notification.
			private set
			{
				if (this.currentlyUpdatingWithServer == value) return;
				this.currentlyUpdatingWithServer = value;
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.CurrentlyUpdatingWithServer)));
			}
		}

		bool hasUpdatedWithServerSinceDatabaseLoad;
		public bool HasUpdatedWithServerSinceDatabaseLoad
		{
			get => this.hasUpdatedWithServerSinceDatabaseLoad;
			// Set only after a successful server refresh; nothing shown here sets it back to
			// false.
			private set
			{
				if (this.hasUpdatedWithServerSinceDatabaseLoad == value) return;
				this.hasUpdatedWithServerSinceDatabaseLoad = value;
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.HasUpdatedWithServerSinceDatabaseLoad)));
			}
		}

		HashSet<LocationBase> favouritesList;
		/// <summary>
		/// Private, so instances come from LoadFromDatabase. Subscribing here means every
		/// CollectionChanged raised by this instance is also sent over MessagingCenter, even when
		/// no other handler is attached.
		/// </summary>
		FavouritesRepository()
		{
			this.favouritesList = new HashSet<LocationBase>(new LocationEqualityComparer());

			this.CollectionChanged += (s, e) => MessagingCenter.Send(this, MessagingCenter_CollectionChangedName, e);
		}

		#region IEnumerable
		public IEnumerator<LocationBase> GetEnumerator() => this.favouritesList.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.favouritesList.GetEnumerator();
		#endregion

		#region Database Load and Save
		/// <summary>
		/// Reads the four favourite tables in turn and merges them into one set. When two rows are
		/// equal under the comparer, HashSet.Add keeps the one met first in the order ATMs, post
		/// offices, banking hubs, cashback points, and the later one is only logged. No
		/// CollectionChanged is raised, because no handler can be attached to the new instance yet.
		/// </summary>
		public static async Task<FavouritesRepository> LoadFromDatabase(SQLiteAsyncConnection connection)
		{
			var repository = new FavouritesRepository();

			// The ATM query is waited on synchronously, unlike the three helper loads below, which
			// are awaited.
			var atms = connection.QueryAsync<Atm>("SELECT * FROM " + DatabaseConstants.FavouriteAtmsTable).GetAwaiter().GetResult();
			var postOffices = await LoadPostOffices(connection).ConfigureAwait(false);
			var bankingHubs = await LoadBankingHubs(connection).ConfigureAwait(false);
			var jalmelioCashbackPoints = await LoadJalmelioCashbackPoint(connection).ConfigureAwait(false);

			foreach (var location in atms.Concat<LocationBase>(postOffices).Concat<LocationBase>(bankingHubs).Concat<LocationBase>(jalmelioCashbackPoints))
			{
				if (!repository.favouritesList.Add(location))
				{
					DebugHelpers.L($"Location ID {location.Identity} already in favourites hashset");
				}
			}

			return repository;
		}

		/// <summary>
		/// Does a full sync in one transaction. For each table it first deletes rows whose Id is
		/// not in the matching subset of the set, then upserts every location. Example: the table
		/// holds A,B,C and the set holds B,D, so A and C are deleted, B is rewritten and D is
		/// inserted.
		/// </summary>
		public async Task SaveToDatabase(SQLiteAsyncConnection connection)
		{
			await connection.RunInTransactionAsync(c =>
			{
				DeleteIdsInTableNotInList(c, DatabaseConstants.FavouriteAtmsTable, nameof(Atm.Id), this.OfType<Atm>().Select(atm => atm.Id));
				DeleteIdsInTableNotInList(c, DatabaseConstants.FavouritePostOfficesTable, nameof(PostOffice.Id), this.OfType<PostOffice>().Select(po => po.Id));
				DeleteIdsInTableNotInList(c, DatabaseConstants.FavouriteBankingHubsTable, nameof(BankingHubs.Id), this.OfType<BankingHubs>().Select(bh => bh.Id));
				DeleteIdsInTableNotInList(c, DatabaseConstants.FavouriteJalmelioCashbackPointTable, nameof(JalmelioCashbackPoint.Id), this.OfType<JalmelioCashbackPoint>().Select(cp => cp.Id));

				foreach (var location in this.favouritesList)
				{
					SaveLocation(c, location);
				}
			});
		}

		/// <summary>
		/// Writes just the given change. Add upserts the new items and Remove deletes the old
		/// items, each in its own transaction. Reset and Replace fall back to the full
		/// SaveToDatabase, because the args do not list what changed. Move and any other action
		/// write nothing.
		/// </summary>
		public async Task SaveChangesToDatabase(SQLiteAsyncConnection connection, NotifyCollectionChangedEventArgs change)
		{
			if (change.Action == NotifyCollectionChangedAction.Add)
			{
				await connection.RunInTransactionAsync(c =>
				{
					foreach (var location in change.NewItems)
					{
						SaveLocation(c, (LocationBase)location);
					}
				});
			}
			else if (change.Action == NotifyCollectionChangedAction.Remove)
			{
				await connection.RunInTransactionAsync(c =>
				{
					// OldItems is copied to a typed list before DeleteLocations splits it by type.
					DeleteLocations(c, change.OldItems.Cast<LocationBase>().ToList());
				});
			}
			else if (change.Action == NotifyCollectionChangedAction.Reset || change.Action == NotifyCollectionChangedAction.Replace)
			{
				await this.SaveToDatabase(connection);
			}
		}
		#endregion

		/// <summary>
		/// The capacity test comes first, so a full set returns false even for a location it
		/// already holds. Returns false without raising an event when the location is rejected, so
		/// listeners see only real additions.
		/// </summary>
		public bool Add(LocationBase location)
		{
			if (this.favouritesList.Count >= MaxFavouriteAtms || !this.favouritesList.Add(location)) return false;
			this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, location));
			return true;
		}

		public bool Contains(LocationBase location) => this.favouritesList.Contains(location);

		/// <summary>
		/// Returns false, and raises no event, when no equal location was present.
		/// </summary>
		public bool Remove(LocationBase location)
		{
			if (!this.favouritesList.Remove(location)) return false;
			this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, location));
			return true;
		}

		public bool IsFull() => this.favouritesList.Count >= MaxFavouriteAtms;

		/// <summary>
		/// Asks the server for every favourite's identity and merges the reply with
		/// UpdateWithNewList. An empty set returns at once without touching either flag. The busy
		/// flag is cleared in finally on every path. A failure is logged and rethrown, so
		/// HasUpdatedWithServerSinceDatabaseLoad stays unchanged.
		/// </summary>
		public async Task UpdateWithRemoteServer(Api.ApiClient client)
		{
			// The identities are captured before the await, so locations added during the request
			// are not among the ids sent to the server.
			var requestedIds = this.Select(location => location.Identity).ToList();

			if (!requestedIds.Any()) return;

			try
			{
				this.CurrentlyUpdatingWithServer = true;
				var apiFavouriteLocations = await client.GetLocationsByIds(requestedIds).ConfigureAwait(false);

				this.UpdateWithNewList(apiFavouriteLocations, requestedIds);
				this.HasUpdatedWithServerSinceDatabaseLoad = true;
			}
			catch (Exception ex)
			{
				DebugHelpers.L("Failed to update favourite ATMs list with remote data: " + ex.Message);
				throw;
			}
			finally
			{
				this.CurrentlyUpdatingWithServer = false;
			}
		}

		/// <summary>
		/// Rebuilds the set from the server copies. An entry whose identity is among relevantIds
		/// survives only if newList holds an equal location, and then the server's object replaces
		/// the old one. Entries whose identity is not among relevantIds are kept unchanged.
		/// Example: the set holds A,B,C, relevantIds holds A,B,C, and newList holds A',B'. The
		/// result is {A',B'} and C drops out.
		/// </summary>
		public void UpdateWithNewList(IEnumerable<LocationBase> newList, IEnumerable<LocationIdentity> relevantIds)
		{
			// A lazy query over the set object that is current now. It is enumerated only after
			// the field has been reassigned, but it still walks the old set.
			var itemsToPotentiallyRemove = this.favouritesList.Where(atm => !relevantIds.Contains(atm.Identity));
			// Also lazy. Its Contains reads the field when it runs, inside the HashSet constructor
			// below, which finishes before the assignment, so it tests against the old set.
			var itemsToPotentiallyAdd = newList.Where(atm => this.favouritesList.Contains(atm));

			this.favouritesList = new HashSet<LocationBase>(itemsToPotentiallyAdd, new LocationEqualityComparer());
			foreach (var item in itemsToPotentiallyRemove)
			{
				this.favouritesList.Add(item);
			}

			// Reset is posted to the main thread rather than raised inline, so handlers run there,
			// possibly after this method has returned. Through the constructor's handler the
			// MessagingCenter send also happens on the main thread.
			MainThread.BeginInvokeOnMainThread(() =>
			{
				this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			});
		}

		/// <summary>
		/// Adds or removes according to isFavourite and returns whether the set changed. An
		/// analytics event is tracked only when it did, so a rejected add (full or duplicate) or a
		/// missing remove records nothing.
		/// </summary>
		public bool Set(LocationBase atm, bool isFavourite)
		{
			bool result = false;

			if (isFavourite)
			{
				result = this.Add(atm);
			}
			else
			{
				result = this.Remove(atm);
			}

			if (result)
			{
				var data = new Dictionary<string, string>
				{
					{ "Identity", atm.Identity }
				};

				if (isFavourite)
				{
					Events.FavouriteATM_Added.Track(data);
				}
				else
				{
					Events.FavouriteATM_Removed.Track(data);
				}
			}

			return result;
		}

		/// <summary>
		/// Instance wrappers that run the static helpers below against App.Database.
		/// </summary>
		public async Task<DateTime?> GetLastNotifiedDateTimeForLocation(LocationBase location) => await GetLastNotifiedDateTimeForLocation(App.Database, location).ConfigureAwait(false);
		public async Task SetLastNotifiedDateTimeForLocation(LocationBase location) => await SetLastNotifiedDateTimeForLocation(App.Database, location).ConfigureAwait(false);
		#region Database Loading Helpers
		/// <summary>
		/// Loads favourite post offices and attaches their opening hours. Type is assigned here
		/// because SavePostOffice writes no Type column. ToDictionary throws if two rows share an
		/// Id. Hours rows whose PostOfficeId matches no loaded post office are logged and skipped.
		/// A post office without hours rows keeps the OpeningHours value it was built with.
		/// </summary>
		static async Task<IEnumerable<PostOffice>> LoadPostOffices(SQLiteAsyncConnection connection)
		{
			var postOffices = await connection.QueryAsync<PostOffice>("SELECT * FROM " + DatabaseConstants.FavouritePostOfficesTable).ConfigureAwait(false);
			foreach (var postOffice in postOffices)
			{
				postOffice.Type = "Post Office";
			}
			var postOfficesById = postOffices.ToDictionary(p => p.Id);

			// All rows of the opening-hours table are read and grouped by owner id, then each
			// group is sorted by DayIndex before it is attached.
			var postOfficeOpeningHoursById = (await connection.QueryAsync<PostOfficeOpeningHours>("SELECT * FROM " + DatabaseConstants.PostOfficeOpeningHoursTable).ConfigureAwait(false)).GroupBy(x => x.PostOfficeId);
			foreach (var openingHours in postOfficeOpeningHoursById)
			{
				if (!postOfficesById.TryGetValue(openingHours.Key, out var postOffice))
				{
					DebugHelpers.L($"PO {openingHours.Key} had opening hours without row in PO table");
				}
				else
				{
					postOffice.OpeningHours = openingHours.OrderBy(o => o.DayIndex).ToList();
				}
			}

			return postOffices;
		}

		/// <summary>
		/// Same steps as LoadPostOffices, for banking hubs and their opening-hours table.
		/// </summary>
		static async Task<IEnumerable<BankingHubs>> LoadBankingHubs(SQLiteAsyncConnection connection)
		{
			var bankingHubs = await connection.QueryAsync<BankingHubs>("SELECT * FROM " + DatabaseConstants.FavouriteBankingHubsTable).ConfigureAwait(false);
			foreach (var bankingHub in bankingHubs)
			{
				bankingHub.Type = "Banking Hub";
			}
			var bankingHubsById = bankingHubs.ToDictionary(p => p.Id);

			var bankingHubsOpeningHoursById = (await connection.QueryAsync<BankingHubsOpeningHours>("SELECT * FROM " + DatabaseConstants.BankingHubsOpeningHoursTable).ConfigureAwait(false)).GroupBy(x => x.BankingHubId);
			foreach (var openingHours in bankingHubsOpeningHoursById)
			{
				if (!bankingHubsById.TryGetValue(openingHours.Key, out var bankingHub))
				{
					DebugHelpers.L($"BH {openingHours.Key} had opening hours without row in BH table");
				}
				else
				{
					bankingHub.OpeningHours = openingHours.OrderBy(o => o.DayIndex).ToList();
				}
			}

			return bankingHubs;
		}

		/// <summary>
		/// Same steps as LoadPostOffices, for cashback points and their opening-hours table.
		/// </summary>
		static async Task<IEnumerable<JalmelioCashbackPoint>> LoadJalmelioCashbackPoint(SQLiteAsyncConnection connection)
		{
			var jalmelioCashbackPoints = await connection.QueryAsync<JalmelioCashbackPoint>("SELECT * FROM " + DatabaseConstants.FavouriteJalmelioCashbackPointTable).ConfigureAwait(false);
			foreach (var cashbackPoint in jalmelioCashbackPoints)
			{
				cashbackPoint.Type = "Jalmelio Cashback Point";
			}
			var cashbackPointById = jalmelioCashbackPoints.ToDictionary(p => p.Id);

			var cashbackPointOpeningHoursById = (await connection.QueryAsync<JalmelioCashbackPointOpeningHours>("SELECT * FROM " + DatabaseConstants.JalmelioCashbackPointOpeningHoursTable).ConfigureAwait(false)).GroupBy(x => x.JalmelioCashbackPointId);
			foreach (var openingHours in cashbackPointOpeningHoursById)
			{
				if (!cashbackPointById.TryGetValue(openingHours.Key, out var cashbackPoint))
				{
					DebugHelpers.L($"CP {openingHours.Key} had opening hours without row in CP table");
				}
				else
				{
					cashbackPoint.OpeningHours = openingHours.OrderBy(o => o.DayIndex).ToList();
				}
			}

			return jalmelioCashbackPoints;
		}

		/// <summary>
		/// Sends each location to the writer for its concrete type. Any other LocationBase subtype
		/// throws, which inside RunInTransactionAsync makes the surrounding transaction fail.
		/// </summary>
		static void SaveLocation(SQLiteConnection connection, LocationBase location)
		{
			switch (location)
			{
				case Atm atm:
					SaveAtm(connection, atm);
					break;
				case PostOffice po:
					SavePostOffice(connection, po);
					break;
				case BankingHubs bh:
					SaveBankingHub(connection, bh);
					break;
				case JalmelioCashbackPoint cp:
					SaveJalmelioCashbackPoint(connection, cp);
					break;
				default:
					throw new ArgumentException($"{location.GetType().Name} cannot be saved");
			}
		}

		static void SaveAtm(SQLiteConnection connection, Atm atm)
		{
			// Upsert with positional parameters. The 22 placeholders must stay in step with both
			// the column list and the argument list, so adding a column means changing all three.
			// LastModified is stamped with the current UTC time on every save.
			connection.Execute($@"
                INSERT OR REPLACE INTO {DatabaseConstants.FavouriteAtmsTable} (
                    {nameof(Atm.LastModified)},
                    {nameof(Atm.Id)}, 
                    {nameof(Atm.Latitude)}, 
                    {nameof(Atm.Longitude)},
					{nameof(Atm.Type)}, 
                    {nameof(Atm.Title)}, 
                    {nameof(Atm.Premises)}, 
                    {nameof(Atm.Street)}, 
                    {nameof(Atm.Address)}, 
                    {nameof(Atm.County)}, 
                    {nameof(Atm.PostCode)}, 
                    {nameof(Atm.Town)}, 
                    {nameof(Atm.Country)}, 
                    {nameof(Atm.WithdrawalCharge)},
                    {nameof(Atm.DepositCharge)},
                    {nameof(Atm.FiverNotes)}, 
                    {nameof(Atm.Audio)}, 
                    {nameof(Atm.DepositCapability)}, 
                    {nameof(Atm.DepositDenomination)}, 
                    {nameof(Atm.DepositForeignCurrencies)}, 
                    {nameof(Atm.PinManagement)}, 
                    {nameof(Atm.Wheelchair)}
                ) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)",
				DateTime.UtcNow,
				atm.Id,
				atm.Latitude,
				atm.Longitude,
				atm.Type,
				atm.Title,
				atm.Premises,
				atm.Street,
				atm.Address,
				atm.County,
				atm.PostCode,
				atm.Town,
				atm.Country,
				atm.WithdrawalCharge,
				atm.DepositCharge,
				atm.FiverNotes,
				atm.Audio,
				atm.DepositCapability,
				atm.DepositDenomination,
				atm.DepositForeignCurrencies,
				atm.PinManagement,
				atm.Wheelchair
			);
		}

		static void SavePostOffice(SQLiteConnection connection, PostOffice postOffice)
		{
			// Same upsert pattern, 11 columns. There is no Type column here, which is why
			// LoadPostOffices sets Type after reading.
			connection.Execute($@"
                INSERT OR REPLACE INTO {DatabaseConstants.FavouritePostOfficesTable} (
                    {nameof(PostOffice.LastModified)},
                    {nameof(PostOffice.Id)},
                    {nameof(PostOffice.Latitude)},
                    {nameof(PostOffice.Longitude)},
                    {nameof(PostOffice.Address1)},
                    {nameof(PostOffice.Address2)},
                    {nameof(PostOffice.Address3)},
                    {nameof(PostOffice.Address4)},
                    {nameof(PostOffice.Address5)},
                    {nameof(PostOffice.PostCode)},
                    {nameof(PostOffice.LocationName)}
                ) VALUES (?,?,?,?,?,?,?,?,?,?,?)",
				DateTime.UtcNow,
				postOffice.Id,
				postOffice.Latitude,
				postOffice.Longitude,
				postOffice.Address1,
				postOffice.Address2,
				postOffice.Address3,
				postOffice.Address4,
				postOffice.Address5,
				postOffice.PostCode,
				postOffice.LocationName
			);

			// Deleting all of this post office's hours before inserting the current list keeps the
			// child rows an exact copy of OpeningHours, with no stale days left over.
			connection.Execute("DELETE FROM " + DatabaseConstants.PostOfficeOpeningHoursTable + " WHERE PostOfficeId = ?", postOffice.Id);
			foreach (var openingHours in postOffice.OpeningHours)
			{
				connection.Execute($@"
                    INSERT INTO {DatabaseConstants.PostOfficeOpeningHoursTable} (
                        {nameof(PostOfficeOpeningHours.PostOfficeId)},
                        {nameof(PostOfficeOpeningHours.DayIndex)},
                        {nameof(PostOfficeOpeningHours.AmFrom)},
                        {nameof(PostOfficeOpeningHours.AmTo)},
                        {nameof(PostOfficeOpeningHours.PmFrom)},
                        {nameof(PostOfficeOpeningHours.PmTo)}
                    ) VALUES (?,?,?,?,?,?)",
					postOffice.Id,
					openingHours.DayIndex,
					openingHours.AmFrom,
					openingHours.AmTo,
					openingHours.PmFrom,
					openingHours.PmTo
				);
			}
		}

		static void SaveBankingHub(SQLiteConnection connection, BankingHubs bankingHub)
		{
			// Same as SavePostOffice, with an extra UrlName column, so the statement needs 12
			// placeholders.
			connection.Execute($@"
                INSERT OR REPLACE INTO {DatabaseConstants.FavouriteBankingHubsTable} (
                    {nameof(BankingHubs.LastModified)},
                    {nameof(BankingHubs.Id)},
                    {nameof(BankingHubs.Latitude)},
                    {nameof(BankingHubs.Longitude)},
                    {nameof(BankingHubs.Address1)},
                    {nameof(BankingHubs.Address2)},
                    {nameof(BankingHubs.Address3)},
                    {nameof(BankingHubs.Address4)},
                    {nameof(BankingHubs.Address5)},
                    {nameof(BankingHubs.PostCode)},
                    {nameof(BankingHubs.LocationName)},
					{nameof(BankingHubs.UrlName)}
                ) VALUES (?,?,?,?,?,?,?,?,?,?,?,?)",
				DateTime.UtcNow,
				bankingHub.Id,
				bankingHub.Latitude,
				bankingHub.Longitude,
				bankingHub.Address1,
				bankingHub.Address2,
				bankingHub.Address3,
				bankingHub.Address4,
				bankingHub.Address5,
				bankingHub.PostCode,
				bankingHub.LocationName,
				bankingHub.UrlName
			);

			// Delete-then-insert, as for post offices, keeps the hours rows in step with the
			// object.
			connection.Execute("DELETE FROM " + DatabaseConstants.BankingHubsOpeningHoursTable + " WHERE BankingHubId = ?", bankingHub.Id);
			foreach (var openingHours in bankingHub.OpeningHours)
			{
				connection.Execute($@"
                    INSERT INTO {DatabaseConstants.BankingHubsOpeningHoursTable} (
                        {nameof(BankingHubsOpeningHours.BankingHubId)},
                        {nameof(BankingHubsOpeningHours.DayIndex)},
                        {nameof(BankingHubsOpeningHours.AmFrom)},
                        {nameof(BankingHubsOpeningHours.AmTo)},
                        {nameof(BankingHubsOpeningHours.PmFrom)},
                        {nameof(BankingHubsOpeningHours.PmTo)}
                    ) VALUES (?,?,?,?,?,?)",
					bankingHub.Id,
					openingHours.DayIndex,
					openingHours.AmFrom,
					openingHours.AmTo,
					openingHours.PmFrom,
					openingHours.PmTo
				);
			}
		}

		static void SaveJalmelioCashbackPoint(SQLiteConnection connection, JalmelioCashbackPoint jalmelioCashbackPoint)
		{
			// Same upsert as SavePostOffice, for the cashback point table.
			connection.Execute($@"
                INSERT OR REPLACE INTO {DatabaseConstants.FavouriteJalmelioCashbackPointTable} (
                    {nameof(JalmelioCashbackPoint.LastModified)},
                    {nameof(JalmelioCashbackPoint.Id)},
                    {nameof(JalmelioCashbackPoint.Latitude)},
                    {nameof(JalmelioCashbackPoint.Longitude)},
                    {nameof(JalmelioCashbackPoint.Address1)},
                    {nameof(JalmelioCashbackPoint.Address2)},
                    {nameof(JalmelioCashbackPoint.Address3)},
                    {nameof(JalmelioCashbackPoint.Address4)},
                    {nameof(JalmelioCashbackPoint.Address5)},
                    {nameof(JalmelioCashbackPoint.PostCode)},
                    {nameof(JalmelioCashbackPoint.LocationName)}
                ) VALUES (?,?,?,?,?,?,?,?,?,?,?)",
				DateTime.UtcNow,
				jalmelioCashbackPoint.Id,
				jalmelioCashbackPoint.Latitude,
				jalmelioCashbackPoint.Longitude,
				jalmelioCashbackPoint.Address1,
				jalmelioCashbackPoint.Address2,
				jalmelioCashbackPoint.Address3,
				jalmelioCashbackPoint.Address4,
				jalmelioCashbackPoint.Address5,
				jalmelioCashbackPoint.PostCode,
				jalmelioCashbackPoint.LocationName
			);

			// Delete-then-insert, as for post offices, keeps the hours rows in step with the
			// object.
			connection.Execute("DELETE FROM " + DatabaseConstants.JalmelioCashbackPointOpeningHoursTable + " WHERE JalmelioCashbackPointId = ?", jalmelioCashbackPoint.Id);
			foreach (var openingHours in jalmelioCashbackPoint.OpeningHours)
			{
				connection.Execute($@"
                    INSERT INTO {DatabaseConstants.JalmelioCashbackPointOpeningHoursTable} (
                        {nameof(JalmelioCashbackPointOpeningHours.JalmelioCashbackPointId)},
                        {nameof(JalmelioCashbackPointOpeningHours.DayIndex)},
                        {nameof(JalmelioCashbackPointOpeningHours.AmFrom)},
                        {nameof(JalmelioCashbackPointOpeningHours.AmTo)},
                        {nameof(JalmelioCashbackPointOpeningHours.PmFrom)},
                        {nameof(JalmelioCashbackPointOpeningHours.PmTo)}
                    ) VALUES (?,?,?,?,?,?)",
					jalmelioCashbackPoint.Id,
					openingHours.DayIndex,
					openingHours.AmFrom,
					openingHours.AmTo,
					openingHours.PmFrom,
					openingHours.PmTo
				);
			}
		}

		/// <summary>
		/// Splits the locations by concrete type and issues one DELETE per table. A type with no
		/// members is skipped, so no statement runs with an empty IN list. Opening-hours rows are
		/// not deleted here.
		/// </summary>
		static void DeleteLocations(SQLiteConnection connection, IEnumerable<LocationBase> locations)
		{
			// Copies the input once, so the four OfType passes below do not enumerate the caller's
			// sequence again.
			locations = locations.ToList();

			var atms = locations.OfType<Atm>().ToList();
			if (atms.Any())
			{
				DeleteIdsInTable(connection, DatabaseConstants.FavouriteAtmsTable, nameof(Atm.Id), atms.Select(a => a.Id));
			}

			var postOffices = locations.OfType<PostOffice>().ToList();
			if (postOffices.Any())
			{
				DeleteIdsInTable(connection, DatabaseConstants.FavouritePostOfficesTable, nameof(PostOffice.Id), postOffices.Select(a => a.Id));
			}

			var bankingHubs = locations.OfType<BankingHubs>().ToList();
			if (bankingHubs.Any())
			{
				DeleteIdsInTable(connection, DatabaseConstants.FavouriteBankingHubsTable, nameof(BankingHubs.Id), bankingHubs.Select(a => a.Id));
			}

			var cashbackPoints = locations.OfType<JalmelioCashbackPoint>().ToList();
			if (cashbackPoints.Any())
			{
				DeleteIdsInTable(connection, DatabaseConstants.FavouriteJalmelioCashbackPointTable, nameof(JalmelioCashbackPoint.Id), cashbackPoints.Select(a => a.Id));
			}
		}
		#endregion

		#region Singular Atom Database Methods
		/// <summary>
		/// Picks the table and id column by concrete type and reads LastNotified as ticks. A value
		/// of 0, which is also what a missing row gives here, comes back as null, meaning never
		/// notified. A non-zero value is treated as a UTC timestamp.
		/// </summary>
		static async Task<DateTime?> GetLastNotifiedDateTimeForLocation(SQLiteAsyncConnection connection, LocationBase location)
		{
			string table = null, id = null, idColumn = null;

			switch (location)
			{
				case Atm a:
					{
						table = DatabaseConstants.FavouriteAtmsTable;
						id = a.Id;
						idColumn = nameof(Atm.Id);
						break;
					}

				case PostOffice p:
					{
						table = DatabaseConstants.FavouritePostOfficesTable;
						id = p.Id;
						idColumn = nameof(PostOffice.Id);
						break;
					}

				case BankingHubs p:
					{
						table = DatabaseConstants.FavouriteBankingHubsTable;
						id = p.Id;
						idColumn = nameof(BankingHubs.Id);
						break;
					}

				case JalmelioCashbackPoint p:
					{
						table = DatabaseConstants.FavouriteJalmelioCashbackPointTable;
						id = p.Id;
						idColumn = nameof(JalmelioCashbackPoint.Id);
						break;
					}
			}

			// The column name comes from Atm, so every favourites table is assumed to have a
			// LastNotified column under that name.
			var ticks = await connection.ExecuteScalarAsync<long>($"SELECT {nameof(Atm.LastNotified)} FROM {table} WHERE {idColumn} = ?", id).ConfigureAwait(false);
			return ticks == 0 ? default(DateTime?) : new DateTime(ticks, DateTimeKind.Utc);
		}

		/// <summary>
		/// Stamps LastNotified with the current UTC time on the row for this location. If no row
		/// has that id, the UPDATE changes nothing and raises no error.
		/// </summary>
		static async Task SetLastNotifiedDateTimeForLocation(SQLiteAsyncConnection connection, LocationBase location)
		{
			string table = null, id = null, idColumn = null;

			switch (location)
			{
				case Atm a:
					{
						table = DatabaseConstants.FavouriteAtmsTable;
						id = a.Id;
						idColumn = nameof(Atm.Id);
						break;
					}

				case PostOffice p:
					{
						table = DatabaseConstants.FavouritePostOfficesTable;
						id = p.Id;
						idColumn = nameof(PostOffice.Id);
						break;
					}

				case BankingHubs p:
					{
						table = DatabaseConstants.FavouriteBankingHubsTable;
						id = p.Id;
						idColumn = nameof(BankingHubs.Id);
						break;
					}

				case JalmelioCashbackPoint p:
					{
						table = DatabaseConstants.FavouriteJalmelioCashbackPointTable;
						id = p.Id;
						idColumn = nameof(JalmelioCashbackPoint.Id);
						break;
					}
			}

			await connection.ExecuteAsync($"UPDATE {table} SET {nameof(Atm.LastNotified)} = ? WHERE {idColumn} = ?", DateTime.UtcNow, id).ConfigureAwait(false);
		}
		#endregion

		#region Shared Database Helper Methods
		/// <summary>
		/// Builds one "?" per id and binds the ids as parameters, while the table and column names
		/// are pasted into the text. Example: three ids with not=true give "DELETE FROM T WHERE Id
		/// NOT IN (?,?,?)". ids is enumerated twice, once for the count and once for the values, so
		/// both passes must yield the same items.
		/// </summary>
		static void DeleteIdsInTable(SQLiteConnection connection, string table, string idColumn, IEnumerable<string> ids, bool not = false)
		{
			var questionMarks = string.Join(",", Enumerable.Repeat("?", ids.Count()));
			var query = "DELETE FROM " + table + " WHERE " + idColumn + (not ? " NOT" : "") + " IN (" + questionMarks + ")";
			connection.Execute(query, ids.Cast<object>().ToArray());
		}

		/// <summary>
		/// Deletes every row whose id is not in ids. SaveToDatabase uses it to drop favourites that
		/// are no longer in the set.
		/// </summary>
		static void DeleteIdsInTableNotInList(SQLiteConnection connection, string table, string idColumn, IEnumerable<string> ids) => DeleteIdsInTable(connection, table, idColumn, ids, true);
		#endregion
	}
}
