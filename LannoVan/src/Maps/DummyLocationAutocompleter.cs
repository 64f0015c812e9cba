using System;

using Xamarin.Forms.Maps;

namespace LannoVan.Maps
{
	/// <summary>
	/// No-op ILocationAutocompleter. The region setter is ignored, event subscriptions are
	/// discarded so handlers never run, and SearchQuery is a plain property starting at null.
	/// </summary>
	public class DummyLocationAutocompleter : ILocationAutocompleter
	{
		public MapSpan LimitToRegion
		{
			set
			{
			}
		}

		public string SearchQuery
		{
			get;
			set;
		} = null;

		public event EventHandler<LocationAutocompleteEventArgs> OnSearchPredictionsReceived
		{
			add
			{
			}

			remove
			{
			}
		}

		public event EventHandler OnSearchPredictionsRequested
		{
			add
			{
			}

			remove
			{
			}
		}
	}
}
