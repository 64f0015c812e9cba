/*
 * Holds the sidebar page's shared link and colour constants and its bindable properties, reacts
 * when the page is shown by refreshing bindings and moving screen-reader focus, and supplies two
 * one-way converters for boolean bindings.
 */
using System.Collections.Generic;
using System.Linq;
using LannoVan.Controls;

using Xamarin.Forms;

namespace LannoVan
{
    public partial class SidebarPage : ContentPage
    {
        public static readonly string AdviceUrl = "https://cashnetwork.example/apps-advice-and-guidance/";
        public static readonly string AboutLinkUrl = "https://cashnetwork.example/apps-about-us/";
        public static readonly Color LinkBlue = Color.FromHex("#1976D2");

        /// <summary>
        /// An attached property, so it can be set on any bindable object, with no value until one
        /// is assigned.
        /// </summary>
        public static readonly BindableProperty ConcatenatorProperty
           = BindableProperty.CreateAttached(
               "Concatenator",
               typeof(AccessibilityChildLabelConcatenator),
               typeof(Layout<View>),
               default);

        public static readonly BindableProperty InstitutionSubtextProperty
            = BindableProperty.Create(
                nameof(InstitutionSubtext),
                typeof(string),
                typeof(SidebarPage), string.Empty);

        void IsPresentedChanged(object sender, System.EventArgs e)
        {
            // Raised first so bindings on IsPresented refresh even when the page is being hidden.
            OnPropertyChanged(nameof(IsPresented));
            if (IsPresented)
            {
                // Focus moves only when the page is shown, so screen readers start at the search
                // filters label.
                iOSAccessibility.SendScreenChangedNotification(SearchFiltersLabel, -1);
                AndroidAccessibility.SendFocusEvent(SearchFiltersLabel);
            }
        }
    }

    public class AndroidAccessibilityImportantBooleanConverter : IValueConverter
    {
        /// <summary>
        /// For example, true gives Yes, false gives No, and null or any non-bool gives Auto.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            value is bool b ? b ? ImportantForAccessibility.Yes : ImportantForAccessibility.No : ImportantForAccessibility.Auto;
        /// <summary>
        /// Both converters work one way only, so a two-way binding throws here.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            throw new System.NotSupportedException();
    }

    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            value is bool b ? !b : false;
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            throw new System.NotSupportedException();
    }
}
