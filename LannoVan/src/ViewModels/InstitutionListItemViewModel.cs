/*
 * A bindable row for one institution, holding its name and whether it is selected as a filter;
 * each property raises a change only when its value differs. AtmAdvancedSearchViewModel reads both
 * for its AdvancedSearch flag and change hash.
 */
using System.Diagnostics;
using Xamarin.Forms;

namespace LannoVan.ViewModels
{
	/// <summary>
	/// The debugger shows each row as its name followed by its filter flag.
	/// </summary>
	[DebuggerDisplay("{InstitutionName}: {WillFilter}")]
	public class InstitutionListItemViewModel : BindableObject
	{
		public InstitutionListItemViewModel() =>
			willFilter = false;

		#region Public Members

		private string institutionName;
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

		private bool willFilter;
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

		#endregion
	}
}
