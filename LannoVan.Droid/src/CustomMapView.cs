/*
 * Tracks touches on the map view and gives tappable panels a touch ripple. The map renderer
 * creates CustomMapView as its native control, and its HasUserTouchedScreen reads
 * currentlyBeingTouched and lastTouch from it to pause user tracking while the map is being
 * handled. The assembly attribute registers TappableStackLayoutRenderer for every
 * TappableStackLayout.
 */
using System;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Content;
using Android.Locations;
using Android.Runtime;
using Android.Util;
using Java.Lang;
using LannoVan.Core.Constants;
using LannoVan.Core.Controls;
using LannoVan.Core.Maps;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using Object = Java.Lang.Object;
using ResourceManager = Xamarin.Forms.Platform.Android.ResourceManager;
using Android.Text.Style;
using Java.Interop;

[assembly: ExportRenderer(typeof(TappableStackLayout), typeof(LannoVan.Droid.TappableStackLayoutRenderer))]

namespace LannoVan.Droid
{
    internal class CustomMapView : MapView
    {
        public CustomMapView(Context context) : base(context)
        {
        }

        public CustomMapView(Context context, GoogleMapOptions options) : base(context, options)
        {
        }

        public CustomMapView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CustomMapView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected CustomMapView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// True from the last release until the next press; the renderer reads only the other two
        /// fields.
        /// </summary>
        public bool wasJustTouched;
        public bool currentlyBeingTouched;
        /// <summary>
        /// Holds DateTime ticks of 100 ns, so the renderer's 20000000-tick window is two seconds
        /// after release.
        /// </summary>
        public long lastTouch;

        /// <summary>
        /// Records touch state without consuming events, so the map still gets every gesture;
        /// HasUserTouchedScreen reads lastTouch in ticks.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // ev.Action is compared whole, so moves and extra fingers, whose actions carry pointer
            // bits, leave the state alone; only the first press and the last release change it.
            if (ev.Action == MotionEventActions.Down)
            {
                currentlyBeingTouched = true;
                wasJustTouched = false;
            }
            else if (ev.Action == MotionEventActions.Up)
            {
                currentlyBeingTouched = false;
                wasJustTouched = true;
                // The timestamp is taken at release, so the two-second window starts when the
                // finger lifts.
                lastTouch = DateTime.UtcNow.Ticks;
            }
            return base.OnInterceptTouchEvent(ev);
        }
    }


    /// <summary>
    /// Gives tappable panels a pressed ripple; a custom background colour keeps its look and gets
    /// no ripple.
    /// </summary>
    public class TappableStackLayoutRenderer : VisualElementRenderer<TappableStackLayout>
    {
        public TappableStackLayoutRenderer(Context context) : base(context)
        {
            // Hooked in the constructor so the background is set up for each element this renderer
            // is given.
            this.ElementChanged += TappableStackLayoutRenderer_ElementChanged;
        }

        protected void TappableStackLayoutRenderer_ElementChanged(object source, ElementChangedEventArgs<TappableStackLayout> e)
        {
            if (null != e.NewElement)
            {
                // Only these three backgrounds are replaced by the theme's selectable background;
                // any other colour stays.
                if (new[] { Color.Transparent, Color.White, Color.Default }.Contains(e.NewElement.BackgroundColor))
                {
                    var theme = this.Context.Theme;
                    var outValue = new TypedValue();
                    // The last argument resolves the theme attribute down to a drawable resource
                    // id, which SetBackgroundResource needs.
                    theme.ResolveAttribute(Android.Resource.Attribute.SelectableItemBackground, outValue, true);

                    this.SetBackgroundResource(outValue.ResourceId);
                }

                // Being clickable makes the base handler accept Down, so the later Up and Cancel
                // events also arrive here.
                this.Clickable = true;
                this.Focusable = true;
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // The base result is kept and returned unchanged; pressed-state handling below only
            // adds to it.
            var result = base.OnTouchEvent(e);
            // Moves the ripple hotspot to the touch point, in this view's own coordinates, before
            // Pressed changes so the ripple starts there.
            this.DrawableHotspotChanged(e.GetX(), e.GetY());
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    this.Pressed = true;
                    break;
                case MotionEventActions.Up:
                // Cancel clears the pressed state too, for example when a scrolling parent takes
                // the gesture.
                case MotionEventActions.Cancel:
                    this.Pressed = false;
                    break;
            }
            return result;
        }
    }
}
