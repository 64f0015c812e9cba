/*
 * Bindable item for one choice in the distance units list, carrying its display name and whether
 * it is selected; each setter raises PropertyChanged with the property's name only when the value
 * actually changes.
 */
namespace LannoVan.Core.ViewModels
{
    public class DistanceUnitsListItemViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private bool isSelected;
        private string unitName;

        public DistanceUnitsListItemViewModel()
        {
            // Items start unselected, and nothing in this class deselects other items when one is
            // selected.
            isSelected = false;
        }

        public string UnitName
        {
            get => unitName;
            set
            {
                if (value != unitName)
                {
                    unitName = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("UnitName"));
                }
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
