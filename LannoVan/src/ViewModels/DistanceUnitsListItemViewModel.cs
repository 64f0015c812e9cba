/*
 * A bindable item for one distance unit, holding its name and whether it is selected; each
 * property raises PropertyChanged only when the new value differs.
 */
namespace LannoVan.ViewModels
{
	using System.ComponentModel;

	public class DistanceUnitsListItemViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Sets isSelected to false, the same as the field's default.
		/// </summary>
		public DistanceUnitsListItemViewModel() =>
			isSelected = false;

		#region Public Members

		private string unitName;
		public string UnitName
		{
			get => unitName;
			set
			{
				if (value != unitName)
				{
					unitName = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UnitName)));
				}
			}
		}

		private bool isSelected;
		public bool IsSelected
		{
			get => isSelected;
			set
			{
				if (value != isSelected)
				{
					isSelected = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
				}
			}
		}

		#endregion

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
