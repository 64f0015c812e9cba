/*
 * Collects the Labels inside a layout tree once, at construction. It keeps the layout's
 * screen-reader text (the iOS accessibility label and the Android content description) set to the
 * visible labels' texts joined by ", ". A Text or IsVisible change on any collected label
 * recomputes and reapplies it, but the set of labels is fixed after construction.
 */
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

namespace LannoVan.Core.Controls
{
    public class AccessibilityChildLabelConcatenator
    {
        public System.Func<string> Text;
        public System.Action Update;

        public AccessibilityChildLabelConcatenator(Layout<View> value)
        {
            {
                var children = new List<Label>();
                var stack = new Stack<Layout<View>>();
                stack.Push(value);

                Layout<View> parent = null;
                // Depth first by stack: a layout's own labels are added before its child layouts
                // are pushed, and those pop in reverse. For label A, then layout L1 holding B,
                // then L2 holding C, the order is A, C, B.
                while (stack.Any() && (parent = stack.Pop()) != null)
                {
                    children.AddRange(parent.Children.OfType<Label>());
                    // Only Layout<View> children are walked into, so labels inside other
                    // containers such as a ContentView are not collected.
                    foreach (Layout<View> child in parent.Children.OfType<Layout<View>>())
                    {
                        stack.Push(child);
                    }
                }

                Update = () =>
                {
                    string text = Text();
                    iOSAccessibility.SetAccessibilityLabel(value, text);
                    AndroidAccessibility.SetContentDescription(value, text);
                };
                Text = () => string.Join(", ",
                    children
                    .Where(l => l.IsVisible)
                    .Select(l => l.Text));
                foreach (Label l in children)
                {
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

            // Applies the text once up front; after this, only label changes reapply it.
            Update();
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            throw new System.NotSupportedException();
    }
}
