using System.Linq;
using LannoVan.Core.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LannoVan.Core.Api.Models
{
    public class AtmSearchRequest
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public AtmAdvancedSearchViewModel AdvancedSearchParameters { get; set; }

        /// <summary>
        /// Each filter group is sent as an object keyed "0", "1", ... by position; the service
        /// reads the keys, so the order of entries here must not change.
        /// </summary>
        public JObject ToJson()
        {
            var withdraw = new JObject
            {
                { "0", AdvancedSearchParameters.Notes },
                { "1", AdvancedSearchParameters.FiverNotes },
                { "2", AdvancedSearchParameters.Coins },
                { "3", AdvancedSearchParameters.Currency }
            };

            var deposit = new JObject
            {
                { "0", AdvancedSearchParameters.DepositNotes },
                { "1", AdvancedSearchParameters.DepositCoins }
            };

            var service = new JObject
            {
                { "0", AdvancedSearchParameters.OnlyFreeToUse },
                { "1", AdvancedSearchParameters.PinManagement },
                { "2", AdvancedSearchParameters.SomeoneToHelp },
                { "3", AdvancedSearchParameters.BalanceEnquiry }
            };

            var accessibility = new JObject
            {
                {"0", AdvancedSearchParameters.Wheelchair},
                {"1", AdvancedSearchParameters.StepFreeAccess},
                {"2", AdvancedSearchParameters.HearingLoop},
                {"3", AdvancedSearchParameters.Audio}
            };

            var cashAvailability = new JObject
            {
                { "0", AdvancedSearchParameters.IncludeAtms},
                { "1", AdvancedSearchParameters.IncludePostOffices},
                { "2", AdvancedSearchParameters.IncludeCashbackAtTheTill},
                { "3", AdvancedSearchParameters.IncludeBankingHubs}
            };

            var searchPreference = new JObject
            {
                { "Withdraw", withdraw },
                { "Deposit", deposit },
                { "Service", service },
                { "Accessibility", accessibility },
                { "CashLocation", cashAvailability }
            };

            var locationSearchParameters = new JObject
            {
                {"Latitude", Latitude},
                {"Longitude", Longitude},
                { "SearchPreference", searchPreference}
            };

            // When every institution is selected, an empty list is sent, meaning no institution
            // filter. An empty institution list also counts as all selected, since All on an empty
            // sequence is true.
            var includeAllInstitutions = AdvancedSearchParameters.InstitutionList.All(ins => ins.WillFilter);

            if (includeAllInstitutions)
                locationSearchParameters.Add("InstitutionNames", new JArray());
            else
            {
                locationSearchParameters.Add("InstitutionNames", new JArray(AdvancedSearchParameters.InstitutionList.Where(ins => ins.WillFilter).Select(ins => ins.InstitutionName)));
            }
            return locationSearchParameters;
        }
    }
}
