/*
 * Holds the ATM search filter choices and institution list, and works out whether any filter is
 * active and whether the settings have changed. AdvancedSearch is derived from each institution's
 * WillFilter flag and five feature flags. The constructor's PropertyChanged handler and the
 * per-collection CollectionChanged handler recompute it and announce it only when its value flips.
 * Change detection snapshots GetHashCode, which folds every setting plus each institution's name
 * and flag into one int, and compares later hashes with the snapshot in lastHashCode.
 * UpdateInstitutionListWithRemoteServer merges server names into the list, re-sorting and
 * re-snapshotting only when the merge altered the hash.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Forms;

namespace LannoVan.ViewModels
{
	public class AtmAdvancedSearchViewModel : BindableObject
	{
		#region Public Members

		/// <summary>
		/// Raised by TriggerViewModelChanged only when the current hash differs from the previous
		/// hash it was given.
		/// </summary>
		public event EventHandler ViewModelUpdated;

		private bool audio;
		private string currency;
		private bool currentlyUpdatingInstitutionListWithServer;
		private bool depositCoins;
		private bool depositForeignCurrencies;
		private bool depositNotes;
		private bool fiverNotes;
		private bool hasUpdatedInstitutionListSinceDatabaseLoad;
		private ObservableCollection<InstitutionListItemViewModel> institutionList;
		/// <summary>
		/// Last AdvancedSearch value announced; it starts false, so the first time any filter
		/// becomes active a change is raised.
		/// </summary>
		private bool lastAdvancedSearchValue = false;
		/// <summary>
		/// Baseline hash compared by HasChanged() and TriggerViewModelChanged(); the constructor
		/// sets it to the initial state.
		/// </summary>
		private int lastHashCode = 0;
		private bool onlyFreeToUse;
		private bool pinManagement;
		private bool wheelchair;
		private bool includePostOffices;
        private bool includeCashbackAtTheTill;

        public AtmAdvancedSearchViewModel()
		{
            // Skipping AdvancedSearch matters: the nested OnPropertyChanged runs before
            // lastAdvancedSearchValue is updated, so without the check the handler would see the
            // stale value and recurse without end.
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(AdvancedSearch))
                {
                    return;
                }

                var advancedSearch = AdvancedSearch;

                if (advancedSearch != lastAdvancedSearchValue)
                {
                    OnPropertyChanged(nameof(AdvancedSearch));
                    lastAdvancedSearchValue = advancedSearch;
                }
            };

			// Snapshot taken with every field at its default, so HasChanged() stays false until a
			// setting is altered.
			lastHashCode = GetHashCode();
		}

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

		public bool CurrentlyUpdatingInstitutionListWithServer
		{
			get => currentlyUpdatingInstitutionListWithServer;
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
		/// Ignore keeps this out of the SQLite mapping. It is true when at least one institution is
		/// marked to filter or any of onlyFreeToUse, fiverNotes, audio, pinManagement or wheelchair
		/// is set; Currency, post offices and cashback do not count, so setting only
		/// IncludePostOffices leaves it false. A null list counts as no institution filter because
		/// of the == true test.
		/// </summary>
		[Ignore]
		public bool AdvancedSearch
        {
            get
            {
                return InstitutionList?.Any(i => i.WillFilter) == true
                    || onlyFreeToUse
                    || fiverNotes
                    || audio
                    || pinManagement
                    || wheelchair;
            }
        }

		/// <summary>
		/// MaxLength only shapes the SQLite column; the setter accepts strings of any length.
		/// </summary>
		[MaxLength(3)]
		public string Currency
		{
			get => currency;
			set
			{
				if (currency != value)
				{
					currency = value;
					OnPropertyChanged(nameof(Currency));
				}
			}
		}

		public bool FiverNotes
		{
			get => fiverNotes;
			set
			{
				if (fiverNotes != value)
				{
					fiverNotes = value;
					OnPropertyChanged(nameof(FiverNotes));
				}
			}
		}

		public bool Audio
		{
			get => audio;
			set
			{
				if (audio != value)
				{
					audio = value;
					OnPropertyChanged(nameof(Audio));
				}
			}
		}

		public bool PinManagement
		{
			get => pinManagement;
			set
			{
				if (pinManagement != value)
				{
					pinManagement = value;
					OnPropertyChanged(nameof(PinManagement));
				}
			}
		}

		public bool Wheelchair
		{
			get => wheelchair;
			set
			{
				if (wheelchair != value)
				{
					wheelchair = value;
					OnPropertyChanged(nameof(Wheelchair));
				}
			}
		}

		public bool OnlyFreeToUse
		{
			get => onlyFreeToUse;
			set
			{
				if (onlyFreeToUse != value)
				{
					onlyFreeToUse = value;
					OnPropertyChanged(nameof(OnlyFreeToUse));
				}
			}
		}

		public bool IncludePostOffices
		{
			get => includePostOffices;
			set
			{
				if (includePostOffices != value)
				{
					includePostOffices = value;
					OnPropertyChanged(nameof(IncludePostOffices));
				}
			}
		}

        public bool IncludeCashbackAtTheTill
        {
            get => includeCashbackAtTheTill;
            set
            {
                if (includeCashbackAtTheTill != value)
                {
                    includeCashbackAtTheTill = value;
                    OnPropertyChanged(nameof(IncludeCashbackAtTheTill));
                }
            }
        }

		/// <summary>
		/// Ignore keeps this out of the SQLite mapping. Assigning a different collection raises the
		/// change and hooks the new collection's CollectionChanged, so adding or removing items
		/// re-evaluates AdvancedSearch.
		/// </summary>
		[Ignore]
		public ObservableCollection<InstitutionListItemViewModel> InstitutionList
        {
			get => institutionList;
			set
            {
				if (institutionList != value)
                {
					institutionList = value;
					OnPropertyChanged(nameof(InstitutionList));

					RegisterInstitutionListCollectionChanged();
				}
			}
		}

		/// <summary>
		/// InstitutionList must already be set. The busy flag stays true for the whole call and is
		/// cleared in finally even when the fetch throws, while
		/// HasUpdatedInstitutionListSinceDatabaseLoad is set only on success.
		/// </summary>
		public async Task UpdateInstitutionListWithRemoteServer(Api.ApiClient api)
		{
			CurrentlyUpdatingInstitutionListWithServer = true;

			try
			{
				var institutions = await api.RetrieveAllInstitutionNames();

				// The query is lazy and runs during the loop below, so each name is checked
				// against the list as it grows; a name the server returns twice is therefore added
				// once. Matching is exact and case-sensitive.
				var institutionsToAdd = institutions.Where(institution => !InstitutionList.Any(dbInstitution => dbInstitution.InstitutionName.Equals(institution)));

				// Taken before any add or remove, because the lazy query has not run yet, so the
				// check below sees whether the merge altered anything.
				var institutionsAddedHashCode = GetHashCode();

				foreach (var institution in institutionsToAdd)
				{
					InstitutionList.Add(new InstitutionListItemViewModel { InstitutionName = institution });
				}

				// ToList materialises the matches before removing, so the collection is not
				// changed while it is being enumerated. Dropped items lose their WillFilter
				// selection.
				var removedInstitutions = InstitutionList.Where(ins => !institutions.Any(name => name.Equals(ins.InstitutionName))).ToList();
				foreach (var removedInstitution in removedInstitutions)
				{
					InstitutionList.Remove(removedInstitution);
				}

				// The hash depends on list order, so the sorted copy is snapshotted after sorting.
				// That makes the merged list the new baseline, and a server refresh alone does not
				// count as a user change. Assigning through the setter also hooks the new
				// collection.
				if (HasChanged(institutionsAddedHashCode))
				{
					InstitutionList = new ObservableCollection<InstitutionListItemViewModel>(InstitutionList.OrderBy(ins => ins.InstitutionName));

					UpdateHashCode();
				}

				HasUpdatedInstitutionListSinceDatabaseLoad = true;
			}
			finally
			{
				CurrentlyUpdatingInstitutionListWithServer = false;
			}
		}

		/// <summary>
		/// Raises ViewModelUpdated if the state differs from the baseline, then moves the baseline
		/// to the current hash in every case.
		/// </summary>
		public void TriggerViewModelChanged()
		{
			lastHashCode = TriggerViewModelChanged(lastHashCode);
		}

		/// <summary>
		/// Returns the current hash so a caller can keep its own baseline separate from
		/// lastHashCode.
		/// </summary>
		public int TriggerViewModelChanged(int prevHashCode)
		{
			if (HasChanged(prevHashCode, out var hashCode))
			{
				ViewModelUpdated?.Invoke(this, EventArgs.Empty);
			}

			return hashCode;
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

		public bool HasChanged(int previousHashCode, out int newHashCode)
		{
			return previousHashCode != (newHashCode = GetHashCode());
		}

		#endregion

		#region Private Members

		/// <summary>
		/// The handler is attached to whichever collection is current and, like the constructor's
		/// handler, announces AdvancedSearch only when the derived value flips.
		/// </summary>
		private void RegisterInstitutionListCollectionChanged()
        {
			InstitutionList.CollectionChanged += (s, e) =>
			{
				var advancedSearch = AdvancedSearch;

				if (advancedSearch != lastAdvancedSearchValue)
				{
					OnPropertyChanged(nameof(AdvancedSearch));
					lastAdvancedSearchValue = advancedSearch;
				}
			};
		}

		/// <summary>
		/// Folds values in a fixed order by multiplying by 31 from a seed of 8, where false hashes
		/// to 0 and true to 1. For example, after depositNotes the result is 248 if it is false, or
		/// 249 if true. Institutions are folded in list order, so reordering the list changes the
		/// result, and overflow wraps in the default unchecked context.
		/// </summary>
		public override int GetHashCode()
		{
			var result = 8;
			result = 31 * result + depositNotes.GetHashCode();
			result = 31 * result + depositCoins.GetHashCode();
			result = 31 * result + depositForeignCurrencies.GetHashCode();
			result = 31 * result + fiverNotes.GetHashCode();
			result = 31 * result + audio.GetHashCode();
			result = 31 * result + pinManagement.GetHashCode();
			result = 31 * result + wheelchair.GetHashCode();
			result = 31 * result + onlyFreeToUse.GetHashCode();
			result = 31 * result + (currency?.GetHashCode() ?? 0);
			result = 31 * result + includePostOffices.GetHashCode();
            result = 31 * result + includeCashbackAtTheTill.GetHashCode();
            if (institutionList != null)
			{
				foreach (var ins in institutionList)
				{
					result = 31 * result + ins.InstitutionName.GetHashCode();
					result = 31 * result + ins.WillFilter.GetHashCode();
				}
			}
			return result;
		}

		#endregion
	}
}
