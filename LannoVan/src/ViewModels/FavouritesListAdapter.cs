/*
 * Presents a favourites repository as a sorted, enumerable list of location view models that
 * raises collection-change notifications. It listens for the repository's change messages through
 * MessagingCenter, subscribed as this instance and filtered to the given repository. It mirrors
 * adds, removes and resets into a SortedDictionary ordered by the supplied comparer, building view
 * models with the factory. Dispose drops the subscription. LocationDistanceComparer orders
 * locations by distance from a fixed position, breaking ties by identity.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using LannoVan.Api.Entities;
using LannoVan.Database;
using LannoVan.Maps;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.ViewModels
{
	public class FavouritesListAdapter : INotifyCollectionChanged, IEnumerable<LocationListItemViewModel>, IDisposable
	{
		/// <summary>
		/// The default comparer measures distance from default(Position), which is latitude 0,
		/// longitude 0.
		/// </summary>
		public FavouritesListAdapter(FavouritesRepository list, Func<LocationBase, LocationListItemViewModel> viewModelFactoryMethod)
			: this(list, new LocationDistanceComparer(default(Position)), viewModelFactoryMethod)
		{
		}

		public FavouritesListAdapter(FavouritesRepository list, IComparer<LocationBase> comparer, Func<LocationBase, LocationListItemViewModel> viewModelFactoryMethod)
		{
			baseCollection = list;
			collectionComparer = comparer;
			this.viewModelFactoryMethod = viewModelFactoryMethod;
			adaptedCollection = new SortedDictionary<LocationBase, LocationListItemViewModel>(comparer);

			// After subscribing, a Reset is run by hand to fill the dictionary from the
			// repository's current contents; CollectionChanged has no handlers yet, so nothing
			// outside hears it.
			MessagingCenter.Subscribe<FavouritesRepository, NotifyCollectionChangedEventArgs>(this, FavouritesRepository.MessagingCenter_CollectionChangedName, FavouritesList_CollectionChanged, list);
			FavouritesList_CollectionChanged(baseCollection, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		#region Public Members

		#region IDisposable

		public void Dispose()
		{
			MessagingCenter.Unsubscribe<FavouritesRepository, NotifyCollectionChangedEventArgs>(this, FavouritesRepository.MessagingCenter_CollectionChangedName);
		}

		#endregion

		#region IEnumerable<LocationListItemViewModel>

		/// <summary>
		/// Yields view models in comparer order, nearest to the origin first.
		/// </summary>
		public IEnumerator<LocationListItemViewModel> GetEnumerator()
		{
			return adaptedCollection.Values.GetEnumerator();
		}

		#endregion

		#region IEnumerable

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return adaptedCollection.Values.GetEnumerator();
		}

		#endregion

		#region INotifyCollectionChanged

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		#endregion

		#endregion

		#region Private Members

		private readonly SortedDictionary<LocationBase, LocationListItemViewModel> adaptedCollection;
		private readonly FavouritesRepository baseCollection;

		private IComparer<LocationBase> collectionComparer;
		private readonly Func<LocationBase, LocationListItemViewModel> viewModelFactoryMethod;

		private void FavouritesList_CollectionChanged(FavouritesRepository sender, NotifyCollectionChangedEventArgs args)
		{
			switch (args.Action)
			{
				// Each new location gets a fresh view model. SortedDictionary.Add throws
				// ArgumentException for a key the comparer reports as equal to an existing one,
				// such as a location with the same Identity. The event carries only the new view
				// models, with no index.
				case NotifyCollectionChangedAction.Add:
					var addedItems = new List<LocationListItemViewModel>();
					foreach (LocationBase item in args.NewItems)
					{
						var location = viewModelFactoryMethod(item);
						addedItems.Add(location);
						adaptedCollection.Add(item, location);
					}

					CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedItems));

					break;
				// Locations not found in the dictionary are skipped, and the Remove event is
				// raised even when nothing was removed.
				case NotifyCollectionChangedAction.Remove:
					var removedLocations = args.OldItems.Cast<LocationBase>();
					var removedItems = new List<LocationListItemViewModel>();

					foreach (var item in removedLocations)
					{
						if (adaptedCollection.ContainsKey(item))
						{
							var viewModel = adaptedCollection[item];
							removedItems.Add(viewModel);
							adaptedCollection.Remove(item);
						}
					}

					CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems));
					break;
				// Covers Reset as well as Replace and Move. It rebuilds everything from the
				// repository, so every previous view model instance is replaced by a new one.
				default:
					adaptedCollection.Clear();
					foreach (LocationBase item in baseCollection)
					{
						adaptedCollection.Add(item, viewModelFactoryMethod(item));
					}
					CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
					break;
			}
		}

		#endregion
	}

	internal class LocationDistanceComparer : IComparer<LocationBase>
	{
		public LocationDistanceComparer(Position fromPosition)
		{
			originPosition = fromPosition;
		}

		private readonly Position originPosition;

		/// <summary>
		/// Nulls sort first, and two locations with the same Identity compare equal whatever their
		/// coordinates. For example, x at 1 km and y at 3 km from the origin gives a negative
		/// result, so x comes first.
		/// </summary>
		public int Compare(LocationBase x, LocationBase y)
		{
			if (ReferenceEquals(x, y))
			{
				return 0;
			}

			if (ReferenceEquals(x, null))
			{
				return -1;
			}

			if (ReferenceEquals(y, null))
			{
				return 1;
			}

			if (x.Identity == y.Identity)
			{
				return 0;
			}

			var first = Position(x).DistanceFrom(originPosition);
			var second = Position(y).DistanceFrom(originPosition);

			// Different locations at the same distance are ordered by identity, so the sorted
			// dictionary never treats them as duplicate keys.
			var byDistance = first.Meters.CompareTo(second.Meters);
			return byDistance != 0 ? byDistance : string.CompareOrdinal(x.Identity, y.Identity);
		}

		/// <summary>
		/// Builds a Position from the location's latitude and longitude.
		/// </summary>
		private Position Position(LocationBase location) => new Position(location.Latitude, location.Longitude);
	}
}
