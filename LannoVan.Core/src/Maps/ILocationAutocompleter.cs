using System;
using System.Linq;
using Xamarin.Forms.Maps;

namespace LannoVan.Core.Maps
{
    /// <summary>
    /// Describes an object capable of retrieving location autocompletion suggestions from 
    /// the Google Maps API, based on an incomplete query.
    /// </summary>
    public interface ILocationAutocompleter
    {
        /// <summary>
        /// Gets or sets the incomplete search query.
        /// </summary>
        string SearchQuery { get; set; }

        /// <summary>
        /// An event which fires when predictions have been received from the Google Maps API.
        /// </summary>
        event EventHandler<LocationAutocompleteEventArgs> OnSearchPredictionsReceived;

        /// <summary>
        /// An event which fires when the object has requested new predictions from the Google Maps API.
        /// </summary>
        event EventHandler OnSearchPredictionsRequested;
        /// <summary>
        /// Sets the region to which predictions are limited.
        /// </summary>
        MapSpan LimitToRegion { set; }
    }
}
