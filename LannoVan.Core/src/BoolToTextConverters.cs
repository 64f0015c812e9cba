using System;
using System.Globalization;
using Xamarin.Forms;

namespace LannoVan.Core
{
    /// <summary>
    /// true gives "Selected"; false or a non-bool value gives an empty text.
    /// </summary>
    public class BoolToSelectedTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b && b ? "Selected" : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>
    /// true gives "Enabled"; false or a non-bool value gives "Disabled".
    /// </summary>
    public class BoolToEnabledDisabledTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b && b ? "Enabled" : "Disabled";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
