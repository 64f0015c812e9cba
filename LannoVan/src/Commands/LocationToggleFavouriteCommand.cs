/*
 * Adds a location to the app-wide favourites, or removes it if it is already there, and refuses
 * additions once the list reports itself full.
 */
using LannoVan.Api.Entities;
using LannoVan.Api.Infrastructure.Extensions;
using LannoVan.Utilities;
using Xamarin.Forms;

namespace LannoVan.Commands
{
    public class LocationToggleFavouriteCommand : CommandBase<LocationBase>
    {
        private readonly System.Func<Page> currentPageAccessor;

        public override event System.EventHandler CanExecuteChanged;

        public LocationToggleFavouriteCommand(System.Func<Page> currentPageAccessor)
        {
            this.currentPageAccessor = currentPageAccessor;
        }

        protected override bool CanExecuteCore(LocationBase location)
        {
            return true;
        }

        protected override async void ExecuteCore(LocationBase location)
        {
            // Removal is never blocked, because the full check applies only when the location is
            // not yet favourited. A full list can therefore still shrink.
            var alreadyFavourited = App.FavouriteLocations.Contains(location);
            if (!alreadyFavourited && (App.FavouriteLocations.IsFull()))
            {
                await currentPageAccessor.Invoke().DisplayAlert("Maximum amount of favourites reached", "You have reached the maximum number of favourite locations. You can remove a location from your favourites list by tapping on the star icon when viewing the location's details.", "OK");
            }
            else
            {
                // Passing the negation toggles membership: true adds the location and false
                // removes it.
                App.FavouriteLocations.Set(location, !alreadyFavourited);
            }
        }
    }
}
