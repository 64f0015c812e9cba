using System.Collections.ObjectModel;
using LannoVan.Core.Api.Models;
using LannoVan.Core.ViewModels;
using Xunit;

namespace LannoVan.Tests
{
    public class SearchRequestTests
    {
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
            Assert.True((bool)json["SearchPreference"]["Service"]["0"]);
            Assert.True((bool)json["SearchPreference"]["Accessibility"]["0"]);
            Assert.True((bool)json["SearchPreference"]["CashLocation"]["0"]);
            Assert.False((bool)json["SearchPreference"]["CashLocation"]["1"]);
            Assert.Equal("", (string)json["SearchPreference"]["Withdraw"]["3"]);
            Assert.Equal(new[] { "Bank A" }, json["InstitutionNames"].ToObject<string[]>());
        }

        [Fact]
        public void AllOperatorsTickedSendsNone()
        {
            var filters = Filters();
            filters.InstitutionList[1].WillFilter = true;

            var json = new AtmSearchRequest { AdvancedSearchParameters = filters }.ToJson();

            Assert.Empty(json["InstitutionNames"]);
        }
    }
}
