/*
 * Turns a boolean menu-open state into spoken text for the menu toggle, with " button" appended on
 * iOS: true on iOS gives "Close menu button", and false on Android gives "Menu and search
 * filters". Non-boolean input gives an empty string, and ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LannoVan.Core.Controls
{
    public class HamburgerLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
                return b ? "Close menu" + (Device.RuntimePlatform == Device.iOS ? " button" : "") :
                    "Menu and search filters" + (Device.RuntimePlatform == Device.iOS ? " button" : "");
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
