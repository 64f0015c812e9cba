/*
 * A binding converter that turns "is the value null" into a bool, with FalseWhenNull choosing
 * which way round. Converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LannoVan.Core.Utilities
{
    class NullToBoolConverter : IValueConverter
    {
        public bool FalseWhenNull { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With FalseWhenNull false, null gives true and any other value gives false; setting
            // it to true swaps both results.
            return value == null ? !FalseWhenNull : FalseWhenNull;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
