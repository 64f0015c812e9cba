/*
 * Builds the spoken label for the ATM favourite toggle: true gives "Remove this ATM from
 * favourites", false gives "Add this ATM to favourites", and non-boolean input gives an empty
 * string; ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LannoVan.Controls
{
    public class FavouriteLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
                return (b ? "Remove" : "Add") + " this ATM " + (b ? "from" : "to") + " favourites";
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
