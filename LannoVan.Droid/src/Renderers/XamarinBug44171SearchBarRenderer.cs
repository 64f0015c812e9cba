/*
 * On Android 7.0 only, gives a SearchBar that has no height request a height of 48; other versions
 * and explicit heights are left alone.
 */
using Android.Content;
using Android.OS;
using LannoVan.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SearchBar), typeof(XamarinBug44171SearchBarRenderer))]
namespace LannoVan.Droid.Renderers
{
    public class XamarinBug44171SearchBarRenderer : SearchBarRenderer
    {
        public XamarinBug44171SearchBarRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);
            // A negative HeightRequest is the unset default.
            if (e.NewElement != null && Build.VERSION.SdkInt == BuildVersionCodes.N && e.NewElement.HeightRequest < 0)
            {
                e.NewElement.HeightRequest = 48;
            }
        }
    }
}
