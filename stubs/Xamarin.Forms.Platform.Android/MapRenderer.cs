// Stand-in for Xamarin.Forms.Maps.Android's MapRenderer: a MapView whose GoogleMap is handed over
// once it is ready, moved to the regions the Forms map asks for.
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Maps.Android
{
    /// <summary>
    /// Only camera moves reach the GoogleMap here, whereas the real renderer also shows pins, map
    /// type and other Map properties.
    /// </summary>
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        const string MoveMessageName = "MapMoveToRegion";
        bool laidOut;

        public MapRenderer(Context context) : base(context)
        {
        }

        protected GoogleMap NativeMap { get; private set; }

        protected override MapView CreateNativeControl() => new MapView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                MessagingCenter.Unsubscribe<Map, MapSpan>(this, MoveMessageName);
            }
            if (e.NewElement != null)
            {
                MessagingCenter.Subscribe<Map, MapSpan>(this, MoveMessageName, (map, span) => MoveToRegion(span), e.NewElement);
                var control = Control;
                Looper.MainLooper.Post(() => control.GetMapAsync(this));
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map) => OnMapReady(map);

        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            if (laidOut)
            {
                MoveToRegion(Element.LastMoveToRegion);
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            if (!laidOut && r > l)
            {
                laidOut = true;
                MoveToRegion(Element?.LastMoveToRegion);
            }
        }

        void MoveToRegion(MapSpan span)
        {
            if (NativeMap == null || span == null)
            {
                return;
            }
            NativeMap.MoveCamera(CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(
                new LatLng(span.Center.Latitude - span.LatitudeDegrees / 2, span.Center.Longitude - span.LongitudeDegrees / 2),
                new LatLng(span.Center.Latitude + span.LatitudeDegrees / 2, span.Center.Longitude + span.LongitudeDegrees / 2)), 0));
        }
    }
}
