/*
 * Opens the device's map app at a cash location's coordinates, labelled with a name built from the
 * location's type. The constructor only stores the view model and accessor delegates it is given.
 * Execution reads the location passed in and picks a label suffix. It then hands the launch to the
 * main thread and returns without waiting for the map to open.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;
using LannoVan.Core.Utilities;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.ViewModels;
using Map = Xamarin.Essentials.Map;

namespace LannoVan.Core.Commands
{
    public class LocationDirectionsCommand : CommandBase<LocationBase>
    {
        private AtmSettingsViewModel settingsViewModel;
        private readonly Func<string> lastSearchedTextAccessor;
        private readonly Func<Position> userLastPositionAccessor;
        private readonly Func<Position> lastSearchedPositionAccessor;
        private readonly Func<Page> currentPageAccessor;

        /// <inheritdoc/>
        public override event EventHandler CanExecuteChanged;

        /// <summary>
        /// Creates a new <see cref="LocationDirectionsCommand"/> for the given view model.
        /// </summary>
        public LocationDirectionsCommand(
            AtmSettingsViewModel settingsViewModel,
            Func<string> lastSearchedTextAccessor,
            Func<Position> userLastPositionAccessor,
            Func<Position> lastSearchedPositionAccessor,
            Func<Page> currentPageAccessor)
        {
            this.settingsViewModel = settingsViewModel;
            this.lastSearchedTextAccessor = lastSearchedTextAccessor;
            this.userLastPositionAccessor = userLastPositionAccessor;
            this.lastSearchedPositionAccessor = lastSearchedPositionAccessor;
            this.currentPageAccessor = currentPageAccessor;
        }

        /// <inheritdoc/>
        protected override bool CanExecuteCore(LocationBase location)
        {
            // Every location is accepted, so bound controls stay enabled.
            return true;
        }

        /// <inheritdoc/>
        protected override void ExecuteCore(LocationBase location)
        {
            // Type is compared exactly and case-sensitively. An unmatched type keeps the bare
            // label, while "ATM_CT" gives "Cash location - Cash at the till".
            string identity = "Cash location";
            if(location.Type == "ATM")
            {
                identity += " - ATM";
            }
            else if(location.Type == "ATM_CT")
            {
                identity += " - Cash at the till";
            }
            else if(location.Type == "Post Office")
            {
                identity += " - Post Office";
            }
            else if(location.Type == "Banking Hub")
            {
                identity += " - Banking Hubs";
            }

            //https://docs.microsoft.com/en-us/xamarin/essentials/map
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // NavigationMode.Default asks the map app for directions to the point rather than
                // just showing it. The trailing GetAwaiter call does not block, so ExecuteCore
                // returns before the map opens.
                await Map.OpenAsync(location.Latitude,
                                    location.Longitude,
                                    new MapLaunchOptions
                                    {
                                        Name = identity,
                                        NavigationMode = NavigationMode.Default
                                    }).ConfigureAwait(false);

            }).ConfigureAwait(false).GetAwaiter();
        }
    }
}
