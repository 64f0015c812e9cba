// Stand-in for Google Play services' maps (Android.Gms.Maps): a GoogleMap that keeps the markers,
// camera and padding it is given, and reports camera moves, map taps and marker taps as the real
// one does; the map view takes the user's drags and taps.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Runtime;

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Values are stored as given, whereas the real LatLng clamps latitude to -90..90 and wraps
        /// longitude into -180..180.
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => FormattableString.Invariant($"{Latitude:0.#####},{Longitude:0.#####}");
    }

    public class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }

        public LatLng Northeast { get; }

        /// <summary>
        /// Plain averages of the corners; the real getCenter allows for bounds that cross the 180th
        /// meridian.
        /// </summary>
        public LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2);
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resourceId)
        {
            ResourceId = resourceId;
        }

        /// <summary>The drawable shown, or 0 for a drawn bitmap.</summary>
        public int ResourceId { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);

        public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image) => new BitmapDescriptor(0);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal string Title { get; private set; }
        internal LatLng Position { get; private set; }
        internal BitmapDescriptor Icon { get; private set; }
        internal float Rotation { get; private set; }

        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
        public MarkerOptions SetRotation(float rotation) { Rotation = rotation; return this; }
        /// <summary>
        /// Anchor and flatness are ignored here; the real MarkerOptions keeps both.
        /// </summary>
        public MarkerOptions Anchor(float u, float v) => this;
        public MarkerOptions Flat(bool flat) => this;
    }

    public class Marker : Java.Lang.Object
    {
        readonly GoogleMap map;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            this.map = map;
            Title = options.Title;
            Position = options.Position ?? new LatLng(0, 0);
            Icon = options.Icon;
            Rotation = options.Rotation;
        }

        public string Title { get; }

        public BitmapDescriptor Icon { get; }

        public LatLng Position { get; set; }

        public bool Visible { get; set; } = true;

        public float ZIndex { get; set; }

        public float Rotation { get; set; }

        public void Remove() => map.RemoveMarker(this);
    }
}

namespace Android.Gms.Maps
{
    public class GoogleMapOptions : Java.Lang.Object
    {
    }

    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public interface ILocationSourceOnLocationChangedListener
    {
        void OnLocationChanged(Android.Locations.Location location);
    }

    public interface ILocationSource
    {
        void Activate(ILocationSourceOnLocationChangedListener listener);

        void Deactivate();
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal LatLng Center { get; set; }

        internal LatLngBounds Bounds { get; set; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLng(LatLng latLng) => new CameraUpdate { Center = latLng };

        /// <summary>
        /// The padding is dropped, so the camera shows the bounds edge to edge, whereas the real
        /// map keeps that many pixels clear around them.
        /// </summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new CameraUpdate { Bounds = bounds };
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; }
        public bool IndoorLevelPickerEnabled { get; set; }
        public bool ZoomControlsEnabled { get; set; }
        public bool CompassEnabled { get; set; }
    }

    public class VisibleRegion : Java.Lang.Object
    {
        internal VisibleRegion(LatLngBounds bounds)
        {
            LatLngBounds = bounds;
        }

        public LatLngBounds LatLngBounds { get; }
    }

    public class Projection : Java.Lang.Object
    {
        internal Projection(LatLngBounds bounds)
        {
            VisibleRegion = new VisibleRegion(bounds);
        }

        public VisibleRegion VisibleRegion { get; }
    }

    public class GoogleMap : Java.Lang.Object
    {
        readonly List<Marker> markers = new List<Marker>();
        // The camera shows these bounds; it starts on the whole world.
        LatLngBounds bounds = new LatLngBounds(new LatLng(-60, -180), new LatLng(75, 180));
        IOnCameraMoveListener cameraMoveListener;
        IOnMapClickListener mapClickListener;

        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        public UiSettings UiSettings { get; } = new UiSettings();

        public bool MyLocationEnabled { get; set; }

        public (int Left, int Top, int Right, int Bottom) Padding { get; private set; }

        public Projection Projection => new Projection(bounds);

        public LatLng CameraTarget => bounds.Center;

        public IReadOnlyList<Marker> Markers => markers;

        public void SetOnCameraMoveListener(IOnCameraMoveListener listener) => cameraMoveListener = listener;

        public void SetOnMapClickListener(IOnMapClickListener listener) => mapClickListener = listener;

        public void SetContentDescription(string description)
        {
        }

        /// <summary>
        /// The source is never activated here; the real map calls Activate on it while the
        /// my-location layer is on.
        /// </summary>
        public void SetLocationSource(ILocationSource source)
        {
        }

        public void SetPadding(int left, int top, int right, int bottom) => Padding = (left, top, right, bottom);

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            markers.Add(marker);
            return marker;
        }

        internal void RemoveMarker(Marker marker) => markers.Remove(marker);

        public void MoveCamera(CameraUpdate update)
        {
            Apply(update);
            cameraMoveListener?.OnCameraMove();
        }

        public void AnimateCamera(CameraUpdate update, ICancelableCallback callback) => AnimateCamera(update, 0, callback);

        /// <summary>
        /// The camera jumps at once and OnFinish runs before this returns, whatever the duration;
        /// the real map animates over the duration and reports the finish when done.
        /// </summary>
        public void AnimateCamera(CameraUpdate update, int durationMs, ICancelableCallback callback)
        {
            Apply(update);
            cameraMoveListener?.OnCameraMove();
            callback?.OnFinish();
        }

        void Apply(CameraUpdate update)
        {
            if (update.Bounds != null)
            {
                bounds = update.Bounds;
                return;
            }
            var halfLatitude = (bounds.Northeast.Latitude - bounds.Southwest.Latitude) / 2;
            var halfLongitude = (bounds.Northeast.Longitude - bounds.Southwest.Longitude) / 2;
            bounds = new LatLngBounds(
                new LatLng(update.Center.Latitude - halfLatitude, update.Center.Longitude - halfLongitude),
                new LatLng(update.Center.Latitude + halfLatitude, update.Center.Longitude + halfLongitude));
        }

        /// <summary>A tap on a marker, as the user makes it.</summary>
        public void TapMarker(Marker marker) => MarkerClick?.Invoke(this, new MarkerClickEventArgs(marker));

        /// <summary>
        /// A drag's camera moves: the camera pans to centre on the target in steps, each reported
        /// to the camera move listener as the real map reports a gesture's moves.
        /// </summary>
        internal void Pan(LatLng target)
        {
            const int steps = 10;
            var start = CameraTarget;
            for (var step = 1; step <= steps; step++)
            {
                Apply(new CameraUpdate
                {
                    Center = new LatLng(start.Latitude + (target.Latitude - start.Latitude) * step / steps,
                        start.Longitude + (target.Longitude - start.Longitude) * step / steps)
                });
                cameraMoveListener?.OnCameraMove();
            }
        }

        /// <summary>A tap on the map where no marker is.</summary>
        internal void Click(LatLng point) => mapClickListener?.OnMapClick(point);

        public interface ICancelableCallback
        {
            void OnCancel();

            void OnFinish();
        }

        public interface IOnCameraMoveListener
        {
            void OnCameraMove();
        }

        public interface IOnMapClickListener
        {
            void OnMapClick(LatLng point);
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker marker)
            {
                Marker = marker;
            }

            public Marker Marker { get; }

            public bool Handled { get; set; } = true;
        }
    }

    /// <summary>The map view; its GoogleMap is ready as soon as it is asked for.</summary>
    public class MapView : Android.Widget.FrameLayout
    {
        GoogleMap map;

        public MapView(Context context) : base(context)
        {
        }

        public MapView(Context context, GoogleMapOptions options) : base(context)
        {
        }

        public MapView(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }

        public MapView(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context)
        {
        }

        protected MapView(IntPtr javaReference, JniHandleOwnership transfer) : base(Android.App.Application.Context)
        {
        }

        public GoogleMap Map => map;

        public void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            map = map ?? new GoogleMap();
            callback.OnMapReady(map);
        }

        /// <summary>The user's finger drags the map until its centre is at the target.</summary>
        public void Drag(LatLng target)
        {
            Touch(Android.Views.MotionEventActions.Down);
            map?.Pan(target);
            Touch(Android.Views.MotionEventActions.Up);
        }

        /// <summary>The user's finger taps the map where no marker is.</summary>
        public void Tap()
        {
            Touch(Android.Views.MotionEventActions.Down);
            Touch(Android.Views.MotionEventActions.Up);
            map?.Click(map.CameraTarget);
        }

        /// <summary>The finger's touch reaches the view as it reaches a view group first.</summary>
        void Touch(Android.Views.MotionEventActions action) => OnInterceptTouchEvent(new Android.Views.MotionEvent(action, 0, 0));
    }
}
