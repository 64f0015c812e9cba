/*
 * Lets a CustomButton drop the native press and elevation shadow: on Android 5 and later, the
 * button's original StateListAnimator is saved when an element attaches, then swapped for null or
 * restored whenever DisableShadow changes.
 */
using Android.OS;
using Android.Views;
using Android.Animation;
using Android.Content;
using LannoVan.Core.Controls;
using LannoVan.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(CustomButton), typeof(CustomButtonRenderer))]
namespace LannoVan.Droid.Renderers
{
    public class CustomButtonRenderer : Xamarin.Forms.Platform.Android.AppCompat.ButtonRenderer
    {
        public CustomButtonRenderer(Context context) : base(context)
        {

        }

        StateListAnimator oldStateListAnimator;

        CustomButton Element
        {
            get { return (CustomButton)base.Element; }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // StateListAnimator exists only from Android 5 on, so earlier versions skip all of
                // this.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    // Saved before any change, so restoring gives back the button's own animator.
                    oldStateListAnimator = Control.StateListAnimator;
                }

                UpdateShadow();
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Matched by name, so this string must follow the property's name.
            if (e.PropertyName == "DisableShadow")
                UpdateShadow();
        }

        void UpdateShadow()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Control.StateListAnimator = Element.DisableShadow ? null : oldStateListAnimator;
            }
        }
    }
}
