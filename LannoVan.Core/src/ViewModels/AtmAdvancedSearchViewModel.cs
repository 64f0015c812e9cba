/*
 * Holds the filter choices of a search form and lets bound controls react to them. Every setter
 * raises PropertyChanged only when its value actually changes. Setters whose field feeds one of
 * the SwitchEnabled expressions also raise those names, so dependent switches refresh. Three of
 * the Include getters read as false while their enabled expression is false, and their setters
 * ignore writes then. A constructor handler and a collection handler recompute AdvancedSearch
 * after changes and raise it only when its value flips, while GetHashCode serves as a fingerprint
 * that HasChanged, TriggerViewModelChanged and the server sync compare against a stored baseline.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using SQLite;
using Xamarin.Forms;
using LannoVan.Core.Api;
using System.Diagnostics;

namespace LannoVan.Core.ViewModels
{
    public class AtmAdvancedSearchViewModel : BindableObject
    {
		/// <summary>
		/// Backing fields start false and currency starts null, so a new instance has
		/// AdvancedSearch false, which matches the default of lastAdvancedSearchValue.
		/// </summary>
		private bool coins = false;
		private bool fiverNotes = false;
		private bool notes = false;
		private string currency;
		private bool depositCoins = false;
		private bool depositNotes = false;
		private bool onlyFreeToUse = false;
		private bool pinManagement = false;
        private bool someoneToHelp = false;
		private bool balanceEnquiry = false;
		private bool wheelchair = false;
        private bool stepFreeAccess = false;
        private bool hearingLoop = false;
        private bool audio = false;
        private bool includeAtms = false;
        private bool includePostOffices = false;
        private bool includeBankingHubs = false;
        private bool includeJalmelioCashbackPoint = false;
        private bool includeCashbackAtTheTill = false;
        private bool currentlyUpdatingInstitutionListWithServer = false;
        private bool depositForeignCurrencies = false;
        /// <summary>
        /// Set only after a server sync completes without throwing; nothing in this class sets it
        /// back to false.
        /// </summary>
        private bool hasUpdatedInstitutionListSinceDatabaseLoad = false;

        public bool HasUpdatedInstitutionListSinceDatabaseLoad
        {
            get { return hasUpdatedInstitutionListSinceDatabaseLoad; }
            private set
            {
                if (hasUpdatedInstitutionListSinceDatabaseLoad != value)
                {
                    hasUpdatedInstitutionListSinceDatabaseLoad = value;
                    OnPropertyChanged(nameof(HasUpdatedInstitutionListSinceDatabaseLoad));
                }
            }
        }


        /// <summary>
        /// True while UpdateInstitutionListWithRemoteServer runs; its finally block clears it
        /// again.
        /// </summary>
        public bool CurrentlyUpdatingInstitutionListWithServer
        {
            get { return currentlyUpdatingInstitutionListWithServer; }
            private set
            {
                if (currentlyUpdatingInstitutionListWithServer != value)
                {
                    currentlyUpdatingInstitutionListWithServer = value;
                    OnPropertyChanged(nameof(CurrentlyUpdatingInstitutionListWithServer));
                }
            }
        }

        /// <summary>
        /// The SQLite Ignore attribute keeps this computed value out of the table mapping.
        /// </summary>
        [Ignore]
        public bool AdvancedSearch
        {
            get
            {
                // Only some flags count here: an institution marked WillFilter, OnlyFreeToUse,
                // FiverNotes, Audio, PinManagement, Wheelchair or DepositCoins. Notes, Coins,
                // Currency, BalanceEnquiry, SomeoneToHelp, StepFreeAccess, HearingLoop and the
                // Include switches do not. A null InstitutionList counts as no institution filter.
                // Example: with only Wheelchair true, noFilters is false and the result is true.
                var noFilters = (InstitutionList?.Any(i => i.WillFilter) ?? false) == false 
                    && onlyFreeToUse == false 
                    && fiverNotes == false 
                    && audio == false
                    && pinManagement == false 
                    && wheelchair == false
                    && depositCoins == false;

                // DepositNotes is checked apart from noFilters, so it alone also makes the result
                // true.
                return noFilters == false || depositNotes;
            }
        }

		public bool Notes
		{
			get { return notes; }
			set
			{
				if (notes != value)
				{
					notes = value;
					OnPropertyChanged(nameof(Notes));
				}
			}
		}

		public bool FiverNotes
		{
			get { return fiverNotes; }
			set
			{
				if (fiverNotes != value)
				{
					fiverNotes = value;
					OnPropertyChanged(nameof(FiverNotes));
				}
			}
		}

		public bool Coins
		{
			get { return coins; }
			set
			{
				if (coins != value)
				{
					coins = value;
					OnPropertyChanged(nameof(Coins));
				}
			}
		}

		/// <summary>
		/// MaxLength sets the SQLite column length; the setter itself does not check the length.
		/// </summary>
		[MaxLength(3)]
		public string Currency
		{
			get { return currency; }
			set
			{
				if (currency != value)
				{
					currency = value;
					OnPropertyChanged(nameof(Currency));
				}
			}
		}

		public bool DepositNotes
		{
			get { return depositNotes; }
			set
			{
				if (depositNotes != value)
				{
					depositNotes = value;
                    OnPropertyChanged(nameof(DepositNotes));
                    // CashbackAtTheTillSwitchEnabled reads DepositNotes, so its binding must be
                    // told to refresh as well.
                    OnPropertyChanged(nameof(CashbackAtTheTillSwitchEnabled));
				}
			}
		}

		public bool DepositCoins
		{
			get { return depositCoins; }
			set
			{
				if (depositCoins != value)
				{
					depositCoins = value;
                    OnPropertyChanged(nameof(DepositCoins));
                    OnPropertyChanged(nameof(CashbackAtTheTillSwitchEnabled));
				}
			}
		}

		public bool OnlyFreeToUse
		{
			get { return onlyFreeToUse; }
			set
			{
				if (onlyFreeToUse != value)
				{
					onlyFreeToUse = value;
					OnPropertyChanged(nameof(OnlyFreeToUse));
				}
			}
		}

		public bool PinManagement
		{
			get { return pinManagement; }
			set
			{
				if (pinManagement != value)
				{
					pinManagement = value;
					OnPropertyChanged(nameof(PinManagement));
                    // PinManagement feeds the post office, banking hub and cashback enabled
                    // expressions, so all three names are raised.
                    OnPropertyChanged(nameof(PostOfficeSwitchEnabled));
                    OnPropertyChanged(nameof(BankingHubsSwitchEnabled));
                    OnPropertyChanged(nameof(CashbackAtTheTillSwitchEnabled));
				}
			}
		}
            
		public bool BalanceEnquiry
		{
			get { return balanceEnquiry; }
			set
			{
				if (balanceEnquiry != value)
				{
					balanceEnquiry = value;
					OnPropertyChanged(nameof(BalanceEnquiry));
                    OnPropertyChanged(nameof(CashbackAtTheTillSwitchEnabled));
				}
			}
		}

        public bool SomeoneToHelp
        {
            get { return someoneToHelp; }
            set
            {
                if (someoneToHelp != value)
                {
                    someoneToHelp = value;
                    OnPropertyChanged(nameof(SomeoneToHelp));
                    // SomeoneToHelp disables both the ATM switch and the cashback switch.
                    OnPropertyChanged(nameof(AtmSwitchEnabled));
                    OnPropertyChanged(nameof(CashbackAtTheTillSwitchEnabled));

                }
            }
        }

        public bool Wheelchair
		{
			get { return wheelchair; }
			set
			{
				if (wheelchair != value)
				{
					wheelchair = value;
					OnPropertyChanged(nameof(Wheelchair));
				}
			}
		}

        public bool Audio
        {
            get { return audio; }
            set
            {
                if (audio != value)
                {
                    audio = value;
                    OnPropertyChanged(nameof(Audio));
                    OnPropertyChanged(nameof(PostOfficeSwitchEnabled));
                    OnPropertyChanged(nameof(BankingHubsSwitchEnabled));
                    OnPropertyChanged(nameof(CashbackAtTheTillSwitchEnabled));
                }
            }
        }

        public bool StepFreeAccess
        {
            get { return stepFreeAccess; }
            set
            {
                if (stepFreeAccess != value)
                {
                    stepFreeAccess = value;
                    OnPropertyChanged(nameof(StepFreeAccess));
                    OnPropertyChanged(nameof(AtmSwitchEnabled));
                    OnPropertyChanged(nameof(CashbackAtTheTillSwitchEnabled));
                }
            }
        }

        /// <summary>
        /// Recomputed on each read; the IncludePostOffices and IncludeBankingHubs setters raise its
        /// change.
        /// </summary>
        public bool StepFreeSwitchEnabled => IncludePostOffices || IncludeBankingHubs;

        public bool HearingLoop
        {
            get { return hearingLoop; }
            set
            {
                if (hearingLoop != value)
                {
                    hearingLoop = value;
                    OnPropertyChanged(nameof(HearingLoop));
                    OnPropertyChanged(nameof(AtmSwitchEnabled));
                    OnPropertyChanged(nameof(CashbackAtTheTillSwitchEnabled));
                }
            }
        }

        /// <summary>
        /// Example: with includeAtms true, setting SomeoneToHelp makes this read false. A write of
        /// false meanwhile is ignored, so clearing SomeoneToHelp makes it read true again. The
        /// setter test parses as AtmSwitchEnabled &amp;&amp; (includeAtms != value).
        /// </summary>
        public bool IncludeAtms
        {
            get { return AtmSwitchEnabled && includeAtms; }
            set
            {
                if (AtmSwitchEnabled && includeAtms != value)
                {
                    includeAtms = value;
                    OnPropertyChanged(nameof(IncludeAtms));
                }
            }
        }


        /// <summary>
        /// SomeoneToHelp, HearingLoop or StepFreeAccess each disable the ATM switch, and their
        /// setters raise this name.
        /// </summary>
        public bool AtmSwitchEnabled => !SomeoneToHelp && !HearingLoop && !StepFreeAccess;

        public bool IncludePostOffices
        {
            get { return PostOfficeSwitchEnabled && includePostOffices; }
            set
            {
                if (PostOfficeSwitchEnabled && includePostOffices != value)
                {
                    includePostOffices = value;
                    OnPropertyChanged(nameof(IncludePostOffices));
                    OnPropertyChanged(nameof(StepFreeSwitchEnabled));
                }
            }
        }

        /// <summary>
        /// Post offices and banking hubs share one rule: PinManagement or Audio disables both.
        /// </summary>
        public bool PostOfficeSwitchEnabled => !PinManagement && !Audio;

        public bool IncludeBankingHubs
        {
            get { return BankingHubsSwitchEnabled && includeBankingHubs; }
            set
            {
                if (BankingHubsSwitchEnabled && includeBankingHubs != value)
                {
                    includeBankingHubs = value;
                    OnPropertyChanged(nameof(IncludeBankingHubs));
                    OnPropertyChanged(nameof(StepFreeSwitchEnabled));
                }
            }
        }

        public bool BankingHubsSwitchEnabled => !PinManagement && !Audio;

        /// <summary>
        /// Unlike the other Include switches, this one has no enabled expression gating its getter
        /// or setter.
        /// </summary>
        public bool IncludeJalmelioCashbackPoint {
            get { return includeJalmelioCashbackPoint; }
            set
            {
                if (includeJalmelioCashbackPoint != value)
                {
                    includeJalmelioCashbackPoint = value;
                    OnPropertyChanged(nameof(IncludeJalmelioCashbackPoint));
                }
            }
        }

        public bool IncludeCashbackAtTheTill
        {
            get { return CashbackAtTheTillSwitchEnabled && includeCashbackAtTheTill; }
            set
            {
                if (CashbackAtTheTillSwitchEnabled && includeCashbackAtTheTill != value)
                {
                    includeCashbackAtTheTill = value;
                    OnPropertyChanged(nameof(IncludeCashbackAtTheTill));
                }
            }
        }

        /// <summary>
        /// Eight flags each disable cashback at the till, and the setter of every one of them
        /// raises this name.
        /// </summary>
        public bool CashbackAtTheTillSwitchEnabled => !PinManagement && !BalanceEnquiry && !DepositCoins && !DepositNotes && !SomeoneToHelp && !HearingLoop && !Audio && !StepFreeAccess;

        private ObservableCollection<InstitutionListItemViewModel> institutionList;
        [Ignore]
        public ObservableCollection<InstitutionListItemViewModel> InstitutionList
        {
            get { return institutionList; }
            set
            {
                // Raising InstitutionList first lets the constructor handler recheck
                // AdvancedSearch against the new list. The collection handler is then attached
                // directly to the new value, so it must not be null.
                if (institutionList != value)
                {
                    institutionList = value;
                    OnPropertyChanged(nameof(InstitutionList));
                    RegisterInstitutionListCollectionChanged();
                }
            }
        }

        public AtmAdvancedSearchViewModel()
        {
            // Watches the object's own PropertyChanged so that any property change rechecks
            // AdvancedSearch. The early return on AdvancedSearch itself stops the raise below from
            // re-entering this handler endlessly.
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(AdvancedSearch))
                {
                    return;
                }

                var newAdvancedSearchValue = AdvancedSearch;
                if (newAdvancedSearchValue != lastAdvancedSearchValue)
                {
                    OnPropertyChanged(nameof(AdvancedSearch));
                    lastAdvancedSearchValue = newAdvancedSearchValue;
                }
            };
            // The baseline for HasChanged() and TriggerViewModelChanged() is the state at
            // construction.
            lastHashCode = GetHashCode();
        }

        /// <summary>
        /// Requires InstitutionList to be set. Example: a local list [A, C] and server names [A, B,
        /// B] give [A, B]. B is added once because the lazy query checks the list as it grows, and
        /// C is removed.
        /// </summary>
        public async Task UpdateInstitutionListWithRemoteServer(ApiClient api)
        {
            CurrentlyUpdatingInstitutionListWithServer = true;

            try
            {
                var institutions = await api.RetrieveAllInstitutionNames();

                var nonExistingInstitutions = institutions
                    .Where(institution => !InstitutionList.Any(dbInstitution => dbInstitution.InstitutionName.Equals(institution)));

                // Captured before any edits, so the re-sort below runs only when adds or removals
                // changed the fingerprint.
                var beforeUpdatesHashCode = GetHashCode();

                foreach (var institutionName in nonExistingInstitutions)
                {
                    InstitutionList.Add(new InstitutionListItemViewModel { 
                        InstitutionName = institutionName,
                    });
                }

                // ToList takes a snapshot of the matches, so the removals do not modify the
                // collection being enumerated.
                var noLongerExistingInstitutions = InstitutionList
                    .Where(ins => !institutions.Any(name => name.Equals(ins.InstitutionName)))
                    .ToList();

                foreach (var institution in noLongerExistingInstitutions)
                {
                    InstitutionList.Remove(institution);
                }

                // Replacing the list with a sorted copy raises InstitutionList and attaches the
                // collection handler to the new list. UpdateHashCode then moves the baseline, so
                // later HasChanged() calls do not report this sync.
                if (HasChanged(beforeUpdatesHashCode))
                {
                    InstitutionList = new ObservableCollection<InstitutionListItemViewModel>(InstitutionList.OrderBy(ins => ins.InstitutionName));
                    UpdateHashCode();
                }

                // Skipped when the fetch or the list edits throw.
                HasUpdatedInstitutionListSinceDatabaseLoad = true;
            }
            finally
            {
                // Runs even on failure, so the busy flag never stays set.
                CurrentlyUpdatingInstitutionListWithServer = false;
            }
        }

        public event EventHandler ViewModelUpdated;

        /// <summary>
        /// Raises ViewModelUpdated when the fingerprint differs from lastHashCode and then stores
        /// the new fingerprint. A second call with no edits in between raises nothing.
        /// </summary>
        public void TriggerViewModelChanged()
        {
            lastHashCode = TriggerViewModelChanged(lastHashCode);
        }

        /// <summary>
        /// Lets a caller keep its own baseline: it passes the previous fingerprint and keeps the
        /// returned one. The current fingerprint is returned whether or not the event fired.
        /// </summary>
        public int TriggerViewModelChanged(int prevHashCode)
        {
            if (HasChanged(prevHashCode, out var newHashCode))
            {
                ViewModelUpdated?.Invoke(this, EventArgs.Empty);
            }
            return newHashCode;
        }

        public void UpdateHashCode()
        {
            lastHashCode = GetHashCode();
        }

        public bool HasChanged()
        {
            return HasChanged(lastHashCode);
        }

        public bool HasChanged(int previousHashCode)
        {
            return HasChanged(previousHashCode, out var _);
        }

        /// <summary>
        /// The assignment inside the comparison stores the fresh fingerprint in newHashCode before
        /// comparing it.
        /// </summary>
        public bool HasChanged(int previousHashCode, out int newHashCode)
        {
            return previousHashCode != (newHashCode = GetHashCode());
        }

        private void RegisterInstitutionListCollectionChanged()
        {
            // Adding, removing or replacing list entries rechecks AdvancedSearch, using the same
            // flip test as the constructor handler.
            InstitutionList.CollectionChanged += (s, e) =>
            {
                var newAdvancedSearchValue = AdvancedSearch;
                if (newAdvancedSearchValue != lastAdvancedSearchValue)
                {
                    OnPropertyChanged(nameof(AdvancedSearch));
                    lastAdvancedSearchValue = newAdvancedSearchValue;
                }
            };
        }

        /// <summary>
        /// The AdvancedSearch value last raised; both handlers compare against it.
        /// </summary>
        private bool lastAdvancedSearchValue;
        /// <summary>
        /// The fingerprint baseline used by the parameterless HasChanged and
        /// TriggerViewModelChanged.
        /// </summary>
        private int lastHashCode;

        /// <summary>
        /// Combines every backing field, then each institution's name and WillFilter in list order,
        /// with a multiply-by-31 step. In the default unchecked context, int overflow wraps. It
        /// reads backing fields, so a stored Include choice counts even while its switch is
        /// disabled. Reordering the list changes the result. Example: starting at 8, a true notes
        /// (bool hash 1) gives 31*8+1 = 249. Each InstitutionName must be non-null.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 8;
            hash = 31 * hash + notes.GetHashCode();
            hash = 31 * hash + fiverNotes.GetHashCode();
            hash = 31 * hash + coins.GetHashCode();
            hash = 31 * hash + (currency?.GetHashCode() ?? 0);
            hash = 31 * hash + depositNotes.GetHashCode();
            hash = 31 * hash + depositCoins.GetHashCode();
            hash = 31 * hash + onlyFreeToUse.GetHashCode();
            hash = 31 * hash + pinManagement.GetHashCode();
            hash = 31 * hash + balanceEnquiry.GetHashCode();
            hash = 31 * hash + someoneToHelp.GetHashCode();
            hash = 31 * hash + wheelchair.GetHashCode();
            hash = 31 * hash + stepFreeAccess.GetHashCode();
            hash = 31 * hash + hearingLoop.GetHashCode();
            hash = 31 * hash + audio.GetHashCode();
            hash = 31 * hash + includeAtms.GetHashCode();
            hash = 31 * hash + includePostOffices.GetHashCode();
            hash = 31 * hash + includeBankingHubs.GetHashCode();
            hash = 31 * hash + includeJalmelioCashbackPoint.GetHashCode();
            hash = 31 * hash + includeCashbackAtTheTill.GetHashCode();
            hash = 31 * hash + depositForeignCurrencies.GetHashCode();
            if (institutionList != null)
                foreach (var item in institutionList)
                {
                    hash = 31 * hash + item.InstitutionName.GetHashCode();
                    hash = 31 * hash + item.WillFilter.GetHashCode();
                }
            return hash;
        }

    }

    /// <summary>
    /// One selectable institution: its name and whether it is chosen as a filter. The debugger
    /// shows it as name: flag.
    /// </summary>
    [DebuggerDisplay("{InstitutionName}: {WillFilter}")]
    public class InstitutionListItemViewModel : BindableObject
    {
        private string institutionName;
        private bool willFilter;
        public InstitutionListItemViewModel()
        {
            willFilter = false;
        }
        public string InstitutionName
        {
            get => institutionName;
            set
            {
                if (value != institutionName)
                {
                    institutionName = value;
                    OnPropertyChanged(nameof(InstitutionName));
                }
            }
        }

        public bool WillFilter
        {
            get => willFilter;
            set
            {
                if (value != willFilter)
                {
                    willFilter = value;
                    OnPropertyChanged(nameof(WillFilter));
                }
            }
        }
    }
}
