/*
 * Keeps a de-duplicated, size-capped set of favourite ATMs and post offices, where two objects
 * count as the same favourite when their Identity values are equal. Instances are only built by
 * LoadFromDatabase, which reads the SQLite favourites tables. Add, Remove and Set change the set
 * and raise CollectionChanged, and each such event is also broadcast through MessagingCenter. The
 * event args can be passed to SaveChangesToDatabase, which turns an Add or Remove into row inserts
 * or deletes and turns a Reset or Replace into a full resync. UpdateWithRemoteServer fetches fresh
 * data for the held identities, merges it in and then raises a Reset.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LannoVan.Api;
using LannoVan.Api.Entities;
using LannoVan.Api.ValueObjects;
using LannoVan.Database.Entities;
using LannoVan.Metrics;
using SQLite;
using Xamarin.Forms;

namespace LannoVan.Database
{
    /// <summary>
    /// List of ATMs (or locations) designated as favourites.
    /// </summary>
    /// <remarks>
    /// We're using a HashSet<> so that adding an existing ATM doesn't do anything.
    ///
    /// We can remove ATMs regardless of whether the list is full.
    ///
    /// We can persist this repository to an SQLite database.
    /// </remarks>
    public class FavouritesRepository : INotifyCollectionChanged, INotifyPropertyChanged, IEnumerable<LocationBase>
    {
        /// <summary>
        /// Checked by Add and IsFull against the count of every location in the set, post offices
        /// included; Remove and LoadFromDatabase do not consult it.
        /// </summary>
        public static readonly int MaxFavouriteAtms = 20;
        /// <summary>
        /// Message name used to forward each CollectionChanged event through MessagingCenter, with
        /// this repository as sender and the event args as payload.
        /// </summary>
        public static readonly string MessagingCenter_CollectionChangedName = "FavouritesRepository_CollectionChanged";

        /// <summary>
        /// Raises PropertyChanged only when the value actually flips; it is true only while
        /// UpdateWithRemoteServer is waiting on the server or merging the reply.
        /// </summary>
        public bool CurrentlyUpdatingWithServer
        {
            get => _currentlyUpdatingWithServer;
            private set
            {
                if (_currentlyUpdatingWithServer != value)
                {
                    _currentlyUpdatingWithServer = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentlyUpdatingWithServer)));
                }
            }
        }
        private bool _currentlyUpdatingWithServer = false;

        /// <summary>
        /// Becomes true after the first successful UpdateWithRemoteServer; nothing in this class
        /// sets it back, so each repository returned by LoadFromDatabase starts at false.
        /// </summary>
        public bool HasUpdatedWithServerSinceDatabaseLoad
        {
            get => _hasUpdatedWithServerSinceDatabaseLoad;
            private set
            {
                if (_hasUpdatedWithServerSinceDatabaseLoad != value)
                {
                    _hasUpdatedWithServerSinceDatabaseLoad = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasUpdatedWithServerSinceDatabaseLoad)));
                }
            }
        }
        private bool _hasUpdatedWithServerSinceDatabaseLoad = false;

        /// <remarks>
        /// Hash set to ensure we don't have duplicates
        /// </remarks>
        private HashSet<LocationBase> favouritesList;

        #region Boilerplate

        /// <summary>
        /// Private so that LoadFromDatabase is the only way to get an instance.
        /// </summary>
        private FavouritesRepository()
        {
            // The comparer makes membership depend on Identity alone, so a fresh object from the
            // server can find or replace a stored one.
            this.favouritesList = new HashSet<LocationBase>(new LocationEqualityComparer());

            // Because the repository subscribes to its own event, every CollectionChanged,
            // including the Reset raised on the main thread by UpdateWithNewList, also goes out as
            // a MessagingCenter message.
            this.CollectionChanged += (s, e) =>
            {
                MessagingCenter.Send(this, MessagingCenter_CollectionChangedName, e);
            };
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Database Persistance

        /// <summary>
        /// The ATM query is blocked on synchronously with GetResult, while the post offices are
        /// awaited; both result sets are then merged into one new repository.
        /// </summary>
        public static async Task<FavouritesRepository> LoadFromDatabase(SQLiteAsyncConnection connection)
        {
            var list = new FavouritesRepository();

            // ATMs are really easy
            var atms = connection.QueryAsync<Atm>("SELECT * FROM " + DatabaseConstants.FavouriteAtmsTable).GetAwaiter().GetResult();

            // But post offices are annoying don't have to have opening hours inserted into them
            var postOffices = await LoadPostOffices(connection).ConfigureAwait(false);

            foreach (var ap in atms.Concat(postOffices))
            {
                // Adds straight to the set rather than through Add, so loading raises no events
                // and applies no cap; on a repeated identity the first row read is kept and the
                // repeat is only logged.
                if (!list.favouritesList.Add(ap))
                {
                    DebugHelpers.L($"Location ID {ap.Identity} already in favourites hashset");
                }
            }

            return list;
        }

        /// <summary>
        /// Save everything in this repository. Only used in absence of modifications, to sync
        /// all items in this repository with the database
        /// </summary>
        public async Task SaveToDatabase(SQLiteAsyncConnection connection)
        {
            // Both purges and all upserts share one transaction. For example, if the ATM table
            // holds A and B and the set holds B and C, A's row is deleted and B and C are
            // upserted.
            await connection.RunInTransactionAsync(c =>
            {
                // Delete all IDs not in the list
                DeleteIdsInTableNotInList(c,
                    DatabaseConstants.FavouriteAtmsTable,
                    nameof(Atm.Id),
                    favouritesList.OfType<Atm>().Select(atm => atm.Id));

                DeleteIdsInTableNotInList(c,
                    DatabaseConstants.FavouritePostOfficesTable,
                    nameof(PostOffice.Id),
                    favouritesList.OfType<PostOffice>().Select(po => po.Id));

                // Save post offices (which will cascade to deleting and inserting opening hours)
                // And save all ATMs
                foreach (var location in favouritesList)
                {
                    SaveLocation(c, location);
                }
            });
        }

        /// <summary>
        /// Save a particular change to the database, or redumps it if the change is too large
        /// </summary>
        public async Task SaveChangesToDatabase(SQLiteAsyncConnection connection, NotifyCollectionChangedEventArgs change)
        {
            // Add upserts each new item and Remove deletes the old items by Id. Reset and Replace
            // fall back to a full SaveToDatabase, and any other action, such as Move, writes
            // nothing.
            if (change.Action == NotifyCollectionChangedAction.Add)
            {
                await connection.RunInTransactionAsync(c =>
                {
                    // Add in this class always carries a single item, but the loop handles any
                    // number.
                    foreach (LocationBase location in change.NewItems)
                    {
                        SaveLocation(c, location);
                    }
                });
            }
            else if (change.Action == NotifyCollectionChangedAction.Remove)
            {
                await connection.RunInTransactionAsync(c =>
                {
                    DeleteLocations(c, change.OldItems.Cast<LocationBase>().ToList());
                });
            }
            else if (change.Action == NotifyCollectionChangedAction.Reset || change.Action == NotifyCollectionChangedAction.Replace)
            {
                // Too complicated to want to code for, just re-dump everything
                await SaveToDatabase(connection);
            }
        }

        #endregion

        #region IEnumerable

        /// <summary>
        /// Enumerates the live set in hash order, not insertion order. UpdateWithNewList swaps in a
        /// new set, so an enumerator taken earlier keeps walking the old one.
        /// </summary>
        public IEnumerator<LocationBase> GetEnumerator()
        {
            return favouritesList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return favouritesList.GetEnumerator();
        }

        #endregion

        #region Modifying list

        /// <summary>
        /// Returns false both when the set is full and when the identity is already present, and
        /// raises the Add event only on true. With 20 favourites held, any new location is refused
        /// without an event.
        /// </summary>
        public bool Add(LocationBase location)
        {
            if (favouritesList.Count < MaxFavouriteAtms)
            {
                if (favouritesList.Add(location))
                {
                    CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, location));
                    return true;
                }
            }

            return false;
        }

        public bool Contains(LocationBase location)
        {
            return favouritesList.Contains(location);
        }

        /// <summary>
        /// Matching is by Identity, so a different object with the same Identity removes the stored
        /// one; the event carries the argument passed in, and DeleteLocations only needs its Id.
        /// </summary>
        public bool Remove(LocationBase location)
        {
            if (favouritesList.Remove(location))
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, location));
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Uses &gt;= so the result stays true even if loading left more than MaxFavouriteAtms
        /// entries.
        /// </summary>
        public bool IsFull()
        {
            return favouritesList.Count >= MaxFavouriteAtms;
        }

        #endregion

        #region API Interactions

        /// <summary>
        /// Update specific ATMs with current remote data, removing ATMs which appear not to be real ATMs anymore.
        /// </summary>
        public async Task UpdateWithRemoteServer(ApiClient client)
        {
            // Send a list of current IDs in our list to the server
            var requestedIds = this.Select(location => location.Identity).ToList();

            // With no favourites, no request is made and neither status flag changes.
            if (requestedIds.Any())
            {
                try
                {
                    // Set before the await and cleared in finally, so it reads false again after
                    // both success and failure.
                    CurrentlyUpdatingWithServer = true;
                    // ConfigureAwait(false) can resume off the UI thread, which is why
                    // UpdateWithNewList posts its event through Device.BeginInvokeOnMainThread.
                    var newList = await client.GetLocationsByIds(requestedIds).ConfigureAwait(false);
                    UpdateWithNewList(newList, requestedIds);
                    HasUpdatedWithServerSinceDatabaseLoad = true;
                }
                catch (Exception e)
                {
                    // The error is logged and rethrown, so callers still see the failure and
                    // HasUpdatedWithServerSinceDatabaseLoad keeps its earlier value.
                    DebugHelpers.L("Failed to update favourite ATMs list with remote data: " + e.Message);
                    throw;
                }
                finally
                {
                    CurrentlyUpdatingWithServer = false;
                }
            }
        }

        /// <summary>
        /// Update the repository with an authoritative list from the server, containing relevant up to date information for the ATMs
        /// we requested. We will completely remove any items in our list which we requested but that aren't in the authoritative list.
        ///
        /// We will only add a new item if it's in our list and the server told us.
        /// </summary>
        public void UpdateWithNewList(IEnumerable<LocationBase> newList, IEnumerable<LocationIdentity> relevantIds)
        {
            // Remove items from our collection that we expected from the received list
            var removing = favouritesList.Where(atm => !relevantIds.Contains(atm.Identity));

            // Add items that we retain (in our list and the new list)
            var adding = newList.Where(atm => favouritesList.Contains(atm));

            // Make a new collection
            this.favouritesList = new HashSet<LocationBase>(adding, new LocationEqualityComparer());

            // And add anything we're retaining that wasn't in the new list
            foreach (var oldLocation in removing)
            {
                // The result is the server copies of items already held, plus held items whose
                // identity was not requested, such as items added while the request was running.
                // Requested items the server left out are dropped, and server items not already
                // held are ignored. Example: held {A,B,C}, requested [A,B], server returns [A,D]
                // gives {A (server copy), C}. The cap is not applied.
                favouritesList.Add(oldLocation);
            }

            // Posted to the main thread because this can run on a background continuation; the
            // Reset reports that the whole set may have changed.
            Device.BeginInvokeOnMainThread(() =>
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            });
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Routes to Add or Remove and records a metrics event with the identity only when the set
        /// actually changed, so refused or repeated calls track nothing.
        /// </summary>
        public bool Set(LocationBase atm, bool isFavourite)
        {
            bool change = false;

            if (isFavourite)
            {
                change = this.Add(atm);
            }
            else
            {
                change = this.Remove(atm);
            }

            if (change)
            {
                var props = new Dictionary<string,string> {{ "Identity", (string)atm.Identity }};
                if (isFavourite)
                {
                    Events.FavouriteATM_Added.Track(props);
                }
                else
                {
                    Events.FavouriteATM_Removed.Track(props);
                }
            }

            return change;
        }

        public async Task<DateTime?> GetLastNotifiedDateTimeForLocation(LocationBase location)
        {
            // Uses the app-wide App.Database connection rather than taking one as a parameter.
            return await GetLastNotifiedDateTimeForLocation(App.Database, location).ConfigureAwait(false);
        }

        public async Task SetLastNotifiedDateTimeForLocation(LocationBase location)
        {
            // Also goes through App.Database, so the timestamp lands on the same rows that
            // SaveToDatabase writes.
            await SetLastNotifiedDateTimeForLocation(App.Database, location).ConfigureAwait(false);
        }

        private static async Task<IEnumerable<PostOffice>> LoadPostOffices(SQLiteAsyncConnection connection)
        {
            var postOffices = await connection.QueryAsync<PostOffice>("SELECT * FROM " + DatabaseConstants.FavouritePostOfficesTable).ConfigureAwait(false);
            foreach (var po in postOffices)
            {
                // The post office table has no Type column (SavePostOffice does not write one), so
                // the type is set again on every load.
                po.Type = "Post Office";
            }
            // ToDictionary throws if two rows share an Id. The dictionary holds the same objects
            // as the returned list, so setting OpeningHours through it updates the list's items.
            var postOfficesById = postOffices.ToDictionary(p => p.Id);

            // Load the denormalised post office opening hours
            var postOfficeOpeningHours = await connection.QueryAsync<PostOfficeOpeningHours>("SELECT * FROM " + DatabaseConstants.PostOfficeOpeningHoursTable).ConfigureAwait(false);

            // Add the post office opening hours into their respective post office rows
            foreach (var group in from x in postOfficeOpeningHours
                                  group x by x.PostOfficeId)
            {
                // Opening hours whose PostOfficeId has no post office row are logged and skipped;
                // a post office with no hour rows keeps whatever OpeningHours it was created with.
                if (!postOfficesById.TryGetValue(group.Key, out PostOffice po))
                {
                    DebugHelpers.L($"PO {group.Key} had opening hours without row in PO table");
                    continue;
                }

                // We need ordered by day of week
                po.OpeningHours = group.OrderBy(o => o.DayIndex).ToList();
            }

            return postOffices;
        }

        /// <summary>
        /// Dispatches on the runtime type; any other LocationBase subtype throws, and the exception
        /// propagates out of the calling transaction callback.
        /// </summary>
        private static void SaveLocation(SQLiteConnection connection, LocationBase location)
        {
            if (location is Atm atm)
            {
                SaveAtm(connection, atm);
            }
            else if (location is PostOffice postOffice)
            {
                SavePostOffice(connection, postOffice);
            }
            else
            {
                throw new ArgumentException($"{location.GetType().Name} cannot be saved");
            }
        }

        private static void SaveAtm(SQLiteConnection connection, Atm atm)
        {
            // Twenty-one placeholders match the twenty-one values in column order; INSERT OR
            // REPLACE replaces any existing row that conflicts with the new one, and LastModified
            // is stamped with the current UTC time.
            connection.Execute(@"
                INSERT OR REPLACE INTO " + DatabaseConstants.FavouriteAtmsTable + @" (
                    LastModified,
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
                    Wheelchair
                ) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)",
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
                atm.Charge,
                atm.FiverNotes,
                atm.Audio,
                atm.DepositCapability,
                atm.DepositDenomination,
                atm.DepositForeignCurrencies,
                atm.PinManagement,
                atm.Wheelchair
            );
        }

        private static void SavePostOffice(SQLiteConnection connection, PostOffice postOffice)
        {
            // Type is not stored for post offices; LoadPostOffices restores it on load.
            connection.Execute(@"
                INSERT OR REPLACE INTO " + DatabaseConstants.FavouritePostOfficesTable + @" (
                    LastModified,
                    Id,
                    Latitude,
                    Longitude,
                    Address1,
                    Address2,
                    Address3,
                    Address4,
                    Address5,
                    PostCode,
                    LocationName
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

            // Delete existing opening hours
            connection.Execute("DELETE FROM " + DatabaseConstants.PostOfficeOpeningHoursTable + " WHERE PostOfficeId = ?", postOffice.Id);

            // Add in the new ones
            foreach (var x in postOffice.OpeningHours)
            {
                // The opening hours are replaced wholesale: every row for this Id was deleted just
                // before, so each save leaves exactly the current list in the table.
                connection.Execute(@"
                    INSERT INTO " + DatabaseConstants.PostOfficeOpeningHoursTable + @" (
                        PostOfficeId,
                        DayIndex,
                        AmFrom,
                        AmTo,
                        PmFrom,
                        PmTo
                    ) VALUES (?,?,?,?,?,?)",
                    postOffice.Id, x.DayIndex, x.AmFrom, x.AmTo, x.PmFrom, x.PmTo);
            }
        }

        private static void DeleteLocations(SQLiteConnection connection, IEnumerable<LocationBase> locations)
        {
            // Materialised once so the two OfType passes below read the same items.
            locations = locations.ToList();

            var atms = locations.OfType<Atm>().ToList();
            // Skipped when the list is empty so that no DELETE is issued with an empty IN list;
            // locations of other types are silently ignored.
            if (atms.Any())
            {
                DeleteIdsInTable(connection,
                    DatabaseConstants.FavouriteAtmsTable,
                    nameof(Atm.Id),
                    atms.Select(a => a.Id));
            }

            var pos = locations.OfType<PostOffice>().ToList();
            if (pos.Any())
            {
                DeleteIdsInTable(connection,
                    DatabaseConstants.FavouritePostOfficesTable,
                    nameof(PostOffice.Id),
                    pos.Select(a => a.Id));
            }
        }

        /// <summary>
        /// Chooses the table and Id column by runtime type, the same way as
        /// SetLastNotifiedDateTimeForLocation.
        /// </summary>
        private static async Task<DateTime?> GetLastNotifiedDateTimeForLocation(SQLiteAsyncConnection connection, LocationBase location)
        {
            string table = null;
            string id = null;
            string idColumn = null;

            if (location is Atm atm)
            {
                table = DatabaseConstants.FavouriteAtmsTable;
                id = atm.Id;
                idColumn = nameof(Atm.Id);
            }
            else if (location is PostOffice po)
            {
                table = DatabaseConstants.FavouritePostOfficesTable;
                id = po.Id;
                idColumn = nameof(PostOffice.Id);
            }

            var currentValue = await connection.ExecuteScalarAsync<long>(
                "SELECT LastNotified FROM " + table + " WHERE " + idColumn + " = ?", id)
                .ConfigureAwait(false);

            // A stored 0 means never notified. Any other value is read as UTC ticks, so this
            // relies on the connection storing the DateTime written by
            // SetLastNotifiedDateTimeForLocation as ticks.
            return (currentValue == 0) ? (DateTime?)null : new DateTime(currentValue, DateTimeKind.Utc);
        }

        private static async Task SetLastNotifiedDateTimeForLocation(SQLiteAsyncConnection connection, LocationBase location)
        {
            string table = null;
            string id = null;
            string idColumn = null;

            if (location is Atm atm)
            {
                table = DatabaseConstants.FavouriteAtmsTable;
                id = atm.Id;
                idColumn = nameof(Atm.Id);
            }
            else if (location is PostOffice po)
            {
                table = DatabaseConstants.FavouritePostOfficesTable;
                id = po.Id;
                idColumn = nameof(PostOffice.Id);
            }

            // Only updates an existing row, so a favourite that has not been saved yet gets no
            // timestamp.
            await connection.ExecuteAsync(
                "UPDATE " + table + " SET LastNotified = ? WHERE " + idColumn + " = ?", DateTime.UtcNow, id)
                .ConfigureAwait(false);

            return;
        }

        /// <summary>
        /// Delete all rows from specified table whose id column is in the collection of provided IDs
        /// </summary>
        private static void DeleteIdsInTable(SQLiteConnection connection, string table, string idColumn, IEnumerable<string> ids, bool not = false)
        {
            // One placeholder per id, so three ids give "?,?,?". The ids are enumerated twice,
            // here and when binding the parameters, so the sequence must yield the same values
            // both times.
            var questionMarks = string.Join(",", Enumerable.Repeat("?", ids.Count()));

            // CAREFUL: assume that none of the parameters can be used for injection
            var query = @"DELETE FROM " + table + @"
                    WHERE " + idColumn + (not ? " NOT" : "") + @" IN (" + questionMarks + ")";

            // Only the ids are bound as parameters; the table and column names are concatenated
            // into the SQL text.
            connection.Execute(query, ids.Cast<object>().ToArray());
        }

        /// <summary>
        /// Delete all rows from specified table whose id column is not in the provided IDs
        /// </summary>
        private static void DeleteIdsInTableNotInList(SQLiteConnection connection, string table, string idColumn, IEnumerable<string> ids)
        {
            // SaveToDatabase uses this to remove rows whose Id no longer appears in the set.
            DeleteIdsInTable(connection, table, idColumn, ids, not: true);
        }

        #endregion
    }

    /// <summary>
    /// Equality for LocationBase
    /// </summary>
    internal class LocationEqualityComparer : IEqualityComparer<LocationBase>
    {
        /// <summary>
        /// Two nulls are equal and a single null is unequal; otherwise equality is Identity's ==
        /// operator, which must agree with Identity.GetHashCode for the HashSet to work.
        /// </summary>
        public bool Equals(LocationBase x, LocationBase y)
        {
            // Handle nulls
            if (x == null && y == null) { return true; }
            if (x == null || y == null) { return false; }

            return x.Identity == y.Identity;
        }

        public int GetHashCode(LocationBase obj)
        {
            // Dereferences obj, so a null location cannot be hashed and therefore cannot be stored
            // in the set.
            return obj.Identity.GetHashCode();
        }
    }
}
