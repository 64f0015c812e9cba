/*
 * Location autocomplete contract: callers set the query and a write-only region limit, and events
 * report when predictions are requested and received.
 */
using System;
using LannoVan.Api.Entities;
using Xamarin.Forms.Maps;

namespace LannoVan.Maps
{
	public interface ILocationAutocompleter
    {
		string SearchQuery { get; set; }
		MapSpan LimitToRegion { set; }
		event EventHandler<LocationAutocompleteEventArgs> OnSearchPredictionsReceived;
		event EventHandler OnSearchPredictionsRequested;
    }
}
