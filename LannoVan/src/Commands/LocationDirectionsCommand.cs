/*
 * Opens directions to a tapped location in an external maps app. The start point is the user's
 * last known position or the last search, and the user is asked only when both are available. The
 * host of the URL depends on the platform and on the iOS Google Maps setting. The URL is opened
 * only if the launcher reports that it can be. The accessors are read when the command runs, so
 * each run sees current values rather than those from construction.
 */
using LannoVan.Api.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using LannoVan.Utilities;
using LannoVan.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.Commands
{
    public class LocationDirectionsCommand : CommandBase<LocationBase>
    {
        private AtmSettingsViewModel settingsViewModel;
        private Func<string> lastSearchedTextAccessor;
        private Func<Position> userLastPositionAccessor;
        private Func<Position> lastSearchedPositionAccessor;
        private Func<Page> currentPageAccessor;

        public override event EventHandler CanExecuteChanged;

        public LocationDirectionsCommand(AtmSettingsViewModel settingsViewModel, Func<string> lastSearchedTextAccessor, Func<Position> userLastPositionAccessor, Func<Position> lastSearchedPositionAccessor, Func<Page> currentPageAccessor)
        {
            this.settingsViewModel = settingsViewModel;
            this.lastSearchedTextAccessor = lastSearchedTextAccessor;
            this.userLastPositionAccessor = userLastPositionAccessor;
            this.lastSearchedPositionAccessor = lastSearchedPositionAccessor;
            this.currentPageAccessor = currentPageAccessor;
        }

        protected override bool CanExecuteCore(LocationBase location)
        {
            return true;
        }

        /// <summary>
        /// Because this is async void, exceptions from the awaited dialog or launcher are not
        /// observed by the caller, and Execute returns before the maps app opens.
        /// </summary>
        protected override async void ExecuteCore(LocationBase location)
        {
            var lastSearchedText = lastSearchedTextAccessor.Invoke();
            var userLastPosition = userLastPositionAccessor.Invoke();
            var currentPage = currentPageAccessor.Invoke();

            var actions = new List<string>();
            var currentLocationText = "Your current location";
            var searchLocationText = !string.IsNullOrWhiteSpace(lastSearchedText) ? "Last searched location" : null;
            var cancelText = "Cancel";
            // A default Position (0,0) counts as no known user position, so the current-location
            // choice is offered only for a non-default position.
            if (userLastPosition != default(Position))
            {
                actions.Add(currentLocationText);
            }
            if (!string.IsNullOrWhiteSpace(searchLocationText))
            {
                actions.Add(searchLocationText);
            }

            // With no choices, source is null and no start address is sent. With one choice, that
            // choice is used without asking. A dismissed sheet returns null, which maps to Cancel.
            string source = actions.FirstOrDefault();
            if (actions.Count > 1)
            {
                source = await currentPage.DisplayActionSheet("Start directions from", cancelText, null, actions.ToArray()) ?? cancelText;
            }
            var parameters = new Dictionary<string, string>();
            string directionsPath;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    directionsPath = "http://maps.apple.com/";
                    break;
                case Device.Android:
                default:
                    directionsPath = "https://maps.google.com/";
                    break;
            }
            // The Google Maps scheme replaces the Apple Maps host only on iOS. Android and all
            // other platforms keep the Google web URL.
            if (settingsViewModel.UseGoogleMapsOnIos && Device.RuntimePlatform == Device.iOS)
            {
                directionsPath = "comgooglemaps://";
            }

            if (source == cancelText)
            {
                return;
            }
            else if (source == currentLocationText)
            {
                // On iOS no saddr is sent for the current location, so the maps app chooses the
                // start itself.
                if (Device.RuntimePlatform == Device.Android)
                {
                    parameters.Add("saddr", "Current Location");
                }
            }
            else if (source != null && source == searchLocationText)
            {
                // The null check on source above matters: with no choices, both source and
                // searchLocationText are null, and without the check the last searched position
                // would be sent as the start.
                var lastSearchedPosition = lastSearchedPositionAccessor.Invoke();
                parameters.Add("saddr", FormattableString.Invariant($"{lastSearchedPosition.Latitude},{lastSearchedPosition.Longitude}"));
            }

            // Invariant formatting keeps '.' as the decimal separator whatever the device culture.
            // For latitude 51.5 and longitude -0.12 this encodes to daddr=51.5%2C-0.12, and the
            // Android start encodes to saddr=Current+Location.
            parameters.Add("daddr", FormattableString.Invariant($"{location.Latitude},{location.Longitude}"));
            var queryString = string.Join("&", parameters.Select(kv => WebUtility.UrlEncode(kv.Key) + "=" + WebUtility.UrlEncode(kv.Value)));
            var url = new Uri($"{directionsPath}?{queryString}");
            // If no app can handle the URL, nothing is shown and the command simply ends.
            if (await Launcher.CanOpenAsync(url))
            {
                await Launcher.OpenAsync(url);
            }
        }
    }
}
