/*
 * Adds a location to, or removes it from, the app-wide favourites. Once that collection reports
 * full it refuses to add, warning the user on the current page instead.
 */
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Utilities;
using LannoVan.Core.ViewModels;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LannoVan.Core.Commands
{
    public class LocationToggleFavouriteCommand : CommandBase<LocationBase>
    {
        private readonly Func<Page> currentPageAccessor;

        /// <inheritdoc/>
        public override event EventHandler CanExecuteChanged;

        public LocationToggleFavouriteCommand(Func<Page> currentPageAccessor)
        {
            this.currentPageAccessor = currentPageAccessor;
        }

        /// <inheritdoc/>
        protected override bool CanExecuteCore(LocationBase location)
        {
            return true;
        }

        /// <inheritdoc/>
        protected override void ExecuteCore(LocationBase location)
        {
            // Removal is always allowed, even when the list is full; only adding to a full list is
            // blocked.
            var isFavourite = App.FavouriteLocations.Contains(location);
            if (!isFavourite && App.FavouriteLocations.IsFull())
            {
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // The accessor is read when the alert runs, so whichever page is current at
                    // that moment hosts it.
                    await currentPageAccessor().DisplayAlert("Maximum amount of favourites reached",
                        "You have reached the maximum number of favourite locations. You can remove a location from your favourites list by tapping on the star icon when viewing the location's details.",
                        "OK");
                }).ConfigureAwait(false).GetAwaiter();

                return;
            }
            // Passing the negated membership flips the state: a favourite is unset, anything else
            // is set.
            App.FavouriteLocations.Set(location, !isFavourite);
        }
    }
}
