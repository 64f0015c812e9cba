/*
 * Checks search by place name end to end: suggestions for a partial name, the results around a
 * chosen place, and the alert for an unknown one. The autocomplete class is also tested on its
 * own, to show that a blank query empties the suggestions at once and leaves no request to be
 * raised.
 */
using System;
using System.Linq;
using System.Threading;
using LannoVan.Core.Maps;
using LannoVan.Droid.Gms;
using Xunit;

namespace LannoVan.Tests
{
    /// <summary>Search by place name, with suggestions.</summary>
    public class PlaceSearchTests
    {
        [Fact]
        public void SuggestionsLeadToTheLocationsAroundThePlaceAndAnUnknownPlaceIsReported()
        {
            var output = AndroidHostRun.Start(AndroidHostRun.ThroughStartUp.Concat(new[] { "type bat", "tap Bath, UK", "type Nowhereville", "search" }),
                AndroidHostRun.At("51.5074,-0.1278"));

            var suggestions = AndroidHostRun.ScreenAfter(output, "type bat");
            // The suggestions for "bat" follow the search box in this order.
            Assert.Contains("<search: bat>\n- Bath, UK\n- Bathampton, Bath, UK\n- BA1 1LN, Bath, UK\n[", suggestions);
            var bath = AndroidHostRun.ScreenAfter(output, "tap Bath, UK");
            Assert.Contains("map: centre 51.3811,-2.359", bath);
            Assert.Contains("3 Milsom Street", bath);
            Assert.DoesNotContain("Strand", bath);
            // A name with no match ends in an alert rather than a search.
            Assert.Contains("== alert: Search results\nUnable to find the location you have searched for.", AndroidHostRun.LastScreen(output));
        }

        [Fact]
        public void ABlankQueryClearsTheSuggestionsWithoutAsking()
        {
            var autocomplete = new GooglePlacesAutocomplete();
            var requested = 0;
            LocationAutocompleteEventArgs received = null;
            // The count is kept with Interlocked because the test reads it on its own thread after
            // waiting.
            autocomplete.OnSearchPredictionsRequested += (s, e) => Interlocked.Increment(ref requested);
            autocomplete.OnSearchPredictionsReceived += (s, e) => received = e;

            autocomplete.SearchQuery = "bat";
            // The blank query comes before any request for "bat" has been raised.
            autocomplete.SearchQuery = "  ";

            // The empty results arrive during the blank assignment itself, since they are checked
            // without any wait.
            Assert.NotNull(received);
            Assert.Empty(received.Results);
            // The sleep gives any request still pending for "bat" time to be raised, so a count of
            // zero means the blank query left none.
            Thread.Sleep(600);
            Assert.Equal(0, requested);
        }
    }
}
