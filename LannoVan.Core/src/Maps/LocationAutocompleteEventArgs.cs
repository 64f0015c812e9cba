/*
 * Carries the result strings of a location autocomplete search; the list starts empty rather than
 * null.
 */
using System.Collections.Generic;

namespace LannoVan.Core.Maps
{
    public class LocationAutocompleteEventArgs
    {
        public LocationAutocompleteEventArgs()
        {
            Results = new List<string>();
        }

        public List<string> Results { get; set; }
    }
}
