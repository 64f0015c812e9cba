/*
 * Builds the JSON body for a cash-location search from a map position and the saved
 * advanced-search filters. ToJson sorts the filter flags into five groups (withdraw, deposit,
 * service, accessibility and cash location), nests them under SearchPreference beside the
 * coordinates, and then appends the institution names. Every group reads AdvancedSearchParameters,
 * so it must be set before ToJson is called.
 */
using System.Linq;
using LannoVan.Core.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SearchRequest = LannoVan.Core.Constants.SiteConstants.CashLocatorConstants.SearchRequest;

namespace LannoVan.Core.Api.Models
{
    public class AtmSearchRequest
    {
        /// <summary>
        /// Latitude and Longitude are copied unchanged into the top level of the request.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Must be non-null, with a non-null InstitutionList, when ToJson runs, because both are
        /// read without a null check.
        /// </summary>
        public AtmAdvancedSearchViewModel AdvancedSearchParameters { get; set; }

        /// <summary>
        /// Each filter group is sent as an object keyed "0", "1", ... by position; the service
        /// reads the keys, so the order of entries here must not change.
        /// </summary>
        public JObject ToJson()
        {
            // The keys inside each group come from the shared SearchRequest constants, so renaming
            // a constant there changes the request sent.
            var withdraw = new JObject
            {
                { SearchRequest.Withdraw.Notes, AdvancedSearchParameters.Notes },
                { SearchRequest.Withdraw.Fivers, AdvancedSearchParameters.FiverNotes },
                { SearchRequest.Withdraw.Coins, AdvancedSearchParameters.Coins },
                { SearchRequest.Withdraw.Currency, AdvancedSearchParameters.Currency }
            };

            var deposit = new JObject
            {
                { SearchRequest.Deposit.Notes, AdvancedSearchParameters.DepositNotes },
                { SearchRequest.Deposit.Coins, AdvancedSearchParameters.DepositCoins }
            };

            var service = new JObject
            {
                { SearchRequest.Service.FreeToUse, AdvancedSearchParameters.OnlyFreeToUse },
                { SearchRequest.Service.PinManagement, AdvancedSearchParameters.PinManagement },
                { SearchRequest.Service.SomeoneToHelp, AdvancedSearchParameters.SomeoneToHelp },
                { SearchRequest.Service.BalanceEnquiry, AdvancedSearchParameters.BalanceEnquiry }
            };

            var accessibility = new JObject
            {
                {SearchRequest.Accessibility.WheelChairAccess, AdvancedSearchParameters.Wheelchair},
                {SearchRequest.Accessibility.StepFreeAccess, AdvancedSearchParameters.StepFreeAccess},
                {SearchRequest.Accessibility.HearingLoop, AdvancedSearchParameters.HearingLoop},
                {SearchRequest.Accessibility.AudioAssistance, AdvancedSearchParameters.Audio}
            };

            // Chooses which kinds of place the search returns: ATMs, post offices, cashback at the
            // till and banking hubs.
            var cashAvailability = new JObject
            {
                { SearchRequest.CashLocation.Atms, AdvancedSearchParameters.IncludeAtms},
                { SearchRequest.CashLocation.PostOffice, AdvancedSearchParameters.IncludePostOffices},
                { SearchRequest.CashLocation.CashAtTheTill, AdvancedSearchParameters.IncludeCashbackAtTheTill},
                { SearchRequest.CashLocation.BankingHubs, AdvancedSearchParameters.IncludeBankingHubs}
            };

            // The group names are written literally here, unlike the keys inside each group.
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
                // For example, if three institutions are listed and two have WillFilter set, the
                // array holds those two names in list order. If all three have it set, the branch
                // above sends an empty array instead.
                locationSearchParameters.Add("InstitutionNames", new JArray(AdvancedSearchParameters.InstitutionList.Where(ins => ins.WillFilter).Select(ins => ins.InstitutionName)));
            }
            // A new JObject is built on every call, so callers can change the result without
            // touching the view model.
            return locationSearchParameters;
        }
    }
}
