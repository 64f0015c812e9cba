/*
 * Mirrors a FavouritesRepository as a sorted, observable sequence of view models. The constructor
 * subscribes to the repository's collection-changed message through MessagingCenter, then fills
 * itself by running the same handler with a Reset. Add and Remove patch the dictionary; every
 * other action rebuilds it from the repository, and each path raises CollectionChanged. Dispose
 * ends the subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Database;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core.ViewModels
{
    public class FavouritesListAdapter : INotifyCollectionChanged, IEnumerable<LocationListItemViewModel>, IDisposable
    {
        /// <summary>
        /// Enumeration walks the values in comparer order, and the comparer also decides which
        /// locations count as the same key.
        /// </summary>
        private readonly SortedDictionary<LocationBase, LocationListItemViewModel> adaptedCollection;
        private readonly FavouritesRepository baseCollection;
        private readonly Func<LocationBase, LocationListItemViewModel> viewModelFactoryMethod;
        private IComparer<LocationBase> collectionComparer;

        public FavouritesListAdapter(FavouritesRepository list, Func<LocationBase, LocationListItemViewModel> viewModelFactoryMethod) : this(list, new LocationDistanceComparer(default(Position)), viewModelFactoryMethod)
        {
        }

        public FavouritesListAdapter(FavouritesRepository list, IComparer<LocationBase> comparer,
            Func<LocationBase, LocationListItemViewModel> viewModelFactoryMethod)
        {
            this.baseCollection = list;
            this.collectionComparer = comparer;
            this.viewModelFactoryMethod = viewModelFactoryMethod;

            adaptedCollection = new SortedDictionary<LocationBase, LocationListItemViewModel>(comparer);

            // Passing list as the source means only messages from that repository instance reach
            // the handler.
            MessagingCenter.Subscribe<FavouritesRepository, NotifyCollectionChangedEventArgs>(this,
                FavouritesRepository.MessagingCenter_CollectionChangedName, FavouritesList_CollectionChanged, list);

            // Reset falls to the default branch, which copies the repository's current contents.
            FavouritesList_CollectionChanged(this.baseCollection, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Dispose()
        {
            // Stops further updates; view models already built are kept.
            MessagingCenter.Unsubscribe<FavouritesRepository, NotifyCollectionChangedEventArgs>(this, FavouritesRepository.MessagingCenter_CollectionChangedName);
        }

        public IEnumerator<LocationListItemViewModel> GetEnumerator()
        {
            // Both enumerators read the live dictionary, so a change during enumeration makes the
            // next move throw.
            return adaptedCollection.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return adaptedCollection.Values.GetEnumerator();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void FavouritesList_CollectionChanged(FavouritesRepository sender,
            NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var newItems = new List<LocationListItemViewModel>();
                    foreach (LocationBase newLocation in args.NewItems)
                    {
                        var viewModel = viewModelFactoryMethod.Invoke(newLocation);
                        newItems.Add(viewModel);
                        // Add throws ArgumentException if the comparer rates the location equal to
                        // a stored key, and the event below is then not raised.
                        adaptedCollection.Add(newLocation, viewModel);
                    }

                    // The event carries no index, so listeners cannot tell where the items landed
                    // in sorted order.
                    CollectionChanged?.Invoke(this,
                        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems));
                    break;

                case NotifyCollectionChangedAction.Remove:
                    var removedLocations = args.OldItems.Cast<LocationBase>();

                    var removedItems = new List<LocationListItemViewModel>();
                    // Locations not held here are skipped, so the event may carry fewer items than
                    // the message, or none; it is raised regardless.
                    foreach (var location in removedLocations)
                        if (adaptedCollection.ContainsKey(location))
                        {
                            var existingViewModel = adaptedCollection[location];
                            removedItems.Add(existingViewModel);
                            adaptedCollection.Remove(location);
                        }

                    CollectionChanged?.Invoke(this,
                        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                            removedItems));
                    break;

                // Reset, Replace and Move all discard every view model and rebuild from the
                // repository, creating a fresh one per location.
                default:
                    adaptedCollection.Clear();
                    foreach (LocationBase atm in baseCollection)
                        adaptedCollection.Add(atm, viewModelFactoryMethod.Invoke(atm));

                    CollectionChanged?.Invoke(this,
                        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    break;
            }
        }
    }
}
