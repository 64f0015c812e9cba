/*
 * Holds the locations returned by a search or id lookup; the list starts empty, not null.
 */
using System.Collections.Generic;
using LannoVan.Core.Api.Entities;

namespace LannoVan.Core.Api.Models
{
    public class AtmSearchResponse
    {
        public AtmSearchResponse()
        {
            SearchResults = new List<LocationBase>();
        }

        public List<LocationBase> SearchResults { get; set; }
    }
}
