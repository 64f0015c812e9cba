/*
 * Extends the button with two bindable flags, DisableShadow (default true) and WrapText (default
 * false), which XAML, styles and bindings can set like any built-in property.
 */
using Xamarin.Forms;

namespace LannoVan.Core.Controls
{
    public class CustomButton : Button
    {
        public CustomButton()
        {
        }

        /// <summary>
        /// The default is true, so a button that is never given a value reports its shadow as
        /// disabled.
        /// </summary>
        public static readonly BindableProperty DisableShadowProperty =
            BindableProperty.Create(nameof(DisableShadow), typeof(bool), typeof(CustomButton), true);

        public bool DisableShadow
        {
            get { return (bool)GetValue(DisableShadowProperty); }
            set { SetValue(DisableShadowProperty, value); }
        }
        public static readonly BindableProperty WrapTextProperty =
            BindableProperty.Create(nameof(WrapText), typeof(bool), typeof(CustomButton), false);
        public bool WrapText
        {
            get { return (bool)GetValue(WrapTextProperty); }
            set { SetValue(WrapTextProperty, value); }
        }
    }
}
