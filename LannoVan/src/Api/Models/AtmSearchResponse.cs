/*
 * Reply shape for searches: SearchResults starts as an empty list, so a reply lacking that key
 * still gives an empty list.
 */
using System.Collections.Generic;
using LannoVan.Api.Entities;

namespace LannoVan.Api.Models
{
  public class AtmSearchResponse
  {
    public AtmSearchResponse()
    {
      this.SearchResults = new List<LocationBase>();
    }

    public List<LocationBase> SearchResults { get; set; }
  }
}
