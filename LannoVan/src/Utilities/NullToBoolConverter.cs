/*
 * Turns a bound value into a bool by checking it for null. FalseWhenNull picks which result null
 * gets, and converting back is not supported.
 */
using System;
using Xamarin.Forms;
using System.Globalization;

namespace LannoVan.Utilities
{
    class NullToBoolConverter : IValueConverter
    {
        public bool FalseWhenNull { get; set; }

        /// <summary>
        /// Null gives the opposite of FalseWhenNull and any other value gives FalseWhenNull itself.
        /// For example, with FalseWhenNull true, null gives false and an object gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null ? !FalseWhenNull : FalseWhenNull;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
