/*
 * Unit tests of the advanced-search view model and of the JSON that AtmSearchRequest.ToJson builds
 * from it. They cover the keys under which filters and operators are sent, how filters that a type
 * cannot meet turn that type off, and how a hash-code snapshot decides when
 * TriggerViewModelChanged raises ViewModelUpdated.
 */
using System.Collections.ObjectModel;
using LannoVan.Core.Api.Models;
using LannoVan.Core.ViewModels;
using Xunit;

namespace LannoVan.Tests
{
    public class SearchRequestTests
    {
        /// <summary>
        /// Two operators with only the first ticked, and an empty currency; each test starts from
        /// this state.
        /// </summary>
        static AtmAdvancedSearchViewModel Filters() => new AtmAdvancedSearchViewModel
        {
            Currency = "",
            InstitutionList = new ObservableCollection<InstitutionListItemViewModel>
            {
                new InstitutionListItemViewModel { InstitutionName = "Bank A", WillFilter = true },
                new InstitutionListItemViewModel { InstitutionName = "Bank B", WillFilter = false },
            }
        };

        [Fact]
        public void ChosenFiltersAndOperatorsAreSentUnderTheirKeys()
        {
            var filters = Filters();
            filters.OnlyFreeToUse = true;
            filters.Wheelchair = true;
            filters.IncludeAtms = true;

            var json = new AtmSearchRequest { Latitude = 51.5, Longitude = -0.12, AdvancedSearchParameters = filters }.ToJson();

            Assert.Equal(51.5, (double)json["Latitude"]);
            // Each preference group is an object keyed by strings: free to use under Service "0",
            // wheelchair under Accessibility "0" and ATMs under CashLocation "0". CashLocation "1"
            // stays false because no other type was included.
            Assert.True((bool)json["SearchPreference"]["Service"]["0"]);
            Assert.True((bool)json["SearchPreference"]["Accessibility"]["0"]);
            Assert.True((bool)json["SearchPreference"]["CashLocation"]["0"]);
            Assert.False((bool)json["SearchPreference"]["CashLocation"]["1"]);
            Assert.Equal("", (string)json["SearchPreference"]["Withdraw"]["3"]);
            // Only ticked operators are sent.
            Assert.Equal(new[] { "Bank A" }, json["InstitutionNames"].ToObject<string[]>());
        }

        [Fact]
        public void AllOperatorsTickedSendsNone()
        {
            var filters = Filters();
            // With both operators ticked there is nothing to restrict, so the list is sent empty
            // rather than naming both.
            filters.InstitutionList[1].WillFilter = true;

            var json = new AtmSearchRequest { AdvancedSearchParameters = filters }.ToJson();

            Assert.Empty(json["InstitutionNames"]);
        }

        [Fact]
        public void FiltersThatATypeCannotMeetSwitchThatTypeOffUntilTheyAreCleared()
        {
            var filters = Filters();
            filters.IncludeAtms = filters.IncludePostOffices = filters.IncludeCashbackAtTheTill = filters.IncludeBankingHubs = true;

            // PIN management and someone to help together disable the post office and cashback
            // switches and switch off post offices, banking hubs and ATMs.
            filters.PinManagement = true;
            filters.SomeoneToHelp = true;

            Assert.False(filters.PostOfficeSwitchEnabled);
            Assert.False(filters.IncludePostOffices);
            Assert.False(filters.IncludeBankingHubs);
            Assert.False(filters.CashbackAtTheTillSwitchEnabled);
            Assert.False(filters.IncludeAtms);
            // A write made while the switch is disabled does not stick: once both filters are
            // cleared, post offices come back on along with ATMs and cashback.
            filters.IncludePostOffices = false;

            filters.PinManagement = false;
            filters.SomeoneToHelp = false;

            Assert.True(filters.IncludePostOffices);
            Assert.True(filters.IncludeAtms);
            Assert.True(filters.IncludeCashbackAtTheTill);
        }

        [Fact]
        public void ClosingTheSidebarRerunsTheSearchOnlyWhenTheFiltersChanged()
        {
            var filters = Filters();
            // UpdateHashCode takes a snapshot of the filters; TriggerViewModelChanged raises
            // ViewModelUpdated only when they differ from that snapshot.
            filters.UpdateHashCode();
            var updates = 0;
            filters.ViewModelUpdated += (s, e) => updates++;

            // Switching on and then off again leaves the state as it was in the snapshot, so no
            // update is raised.
            filters.OnlyFreeToUse = true;
            filters.OnlyFreeToUse = false;
            filters.TriggerViewModelChanged();
            Assert.Equal(0, updates);

            filters.InstitutionList[1].WillFilter = true;
            filters.TriggerViewModelChanged();
            // The first trigger raises one update and the second raises none, so a raised update
            // makes the new state the snapshot.
            filters.TriggerViewModelChanged();
            Assert.Equal(1, updates);
        }
    }
}
