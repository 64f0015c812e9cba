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

        void ow(object sender, System.EventArgs e)
        {
            // Raised first so bindings on IsPresented refresh whether the menu opens or closes.
            OnPropertyChanged(nameof(IsPresented));
            if (IsPresented)
            {
                // Focus moves to the search filters only when the menu opens, on each platform's
                // own API.
                iOSAccessibility.SendScreenChangedNotification(SearchFiltersLabel, -1);
                AndroidAccessibility.SendFocusEvent(SearchFiltersLabel);
            }
        }
    }

    public class AndroidAccessibilityImportantBooleanConverter : IValueConverter
    {
        /// <summary>
        /// A non-bool value maps to Auto, leaving the choice to the platform.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            value is bool b ? b ? ImportantForAccessibility.Yes : ImportantForAccessibility.No : ImportantForAccessibility.Auto;
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            throw new System.NotSupportedException();
    }

    public class InverseBooleanConverter : IValueConverter
    {
        /// <summary>
        /// A non-bool value yields false.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            value is bool b ? !b : false;
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            throw new System.NotSupportedException();
    }

    public class AccessibilityChildLabelConcatenator
    {
        public System.Func<string> Text;
        public System.Action Update;

        /// <summary>
        /// Collects every Label under the given layout, at any depth, once at construction; labels
        /// added or removed later are not tracked.
        /// </summary>
        public AccessibilityChildLabelConcatenator(Layout<View> value)
        {
            {
                var children = new List<Label>();
                var stack = new Stack<Layout<View>>();
                stack.Push(value);

                Layout<View> parent = null;
                // Depth-first walk with an explicit stack; a null entry ends the walk.
                while (stack.Any() && (parent = stack.Pop()) != null)
                {
                    children.AddRange(parent.Children.OfType<Label>());
                    foreach (Layout<View> child in parent.Children.OfType<Layout<View>>())
                    {
                        stack.Push(child);
                    }
                }

                // Update is assigned before Text but only calls it when invoked, so the order is
                // harmless as long as neither runs before both are set.
                Update = () =>
                {
                    string text = Text();
                    iOSAccessibility.SetAccessibilityLabel(value, text);
                    AndroidAccessibility.SetContentDescription(value, text);
                };
                // Hidden labels are skipped, so the description reads only what is on screen, e.g.
                // "Open now, 0.3 miles".
                Text = () => string.Join(", ",
                    children
                    .Where(l => l.IsVisible)
                    .Select(l => l.Text));
                foreach (Label l in children)
                {
                    // Any text or visibility change on a collected label rebuilds the whole
                    // description for both platforms.
                    l.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == Label.TextProperty.PropertyName
                            || e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
                        {
                            Update();
                        }
                    };
                }
            }

            // Sets the description once at construction so it is correct before any label changes.
            Update();
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            throw new System.NotSupportedException();
    }
}
