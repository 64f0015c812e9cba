/*
 * Renders the shared map control on Android with Google Maps. It mirrors the map's location pins
 * as native markers, draws a separate marker for the selected pin and a rotating marker for the
 * user, and follows the user's position with the camera until the user touches or pans the map.
 * OnElementChanged hooks the control's pin collection, its property changes and two
 * messaging-center messages. OnMapReady then configures the native map and creates markers for
 * whatever pins and selection were captured before it existed. Marker icons come from a static
 * cache keyed by drawable id, and the camera callbacks share the nextCameraChangeIsManual flag to
 * tell programmatic moves from manual ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Java.Lang;
using LannoVan.Core;
using LannoVan.Core.Constants;
using LannoVan.Core.Helpers;
using LannoVan.Core.Maps;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using ResourceManager = Xamarin.Forms.Platform.Android.ResourceManager;
using Pin = LannoVan.Core.Maps.Pin;
using LannoVan.Core.Controls;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(CustomMap), typeof(LannoVan.Droid.CustomMapRenderer))]

namespace LannoVan.Droid
{
    /// <summary>
    /// Custom rendering of the map, to overlay show ATM points and add location tracking
    /// </summary>
    public class CustomMapRenderer : MapRenderer, GoogleMap.ICancelableCallback, GoogleMap.IOnCameraMoveListener, GoogleMap.IOnMapClickListener
    {
        /// <summary>
        /// Message name for region moves; the subscription accepts only messages whose sender is
        /// this renderer's element.
        /// </summary>
        private const string MoveMessageName = "MapMoveToRegion";

        private const string CenterMessageName = "CenterMap";

        /// <summary>
        /// Dictionary that caches the map marker icons, so they are not recreated
        /// each time a new marker is added. *Must* be static to prevent crashes
        /// if multiple markers are added in quick succession
        /// </summary>
        private static readonly Dictionary<int, BitmapDescriptor> bitmapCache = new Dictionary<int, BitmapDescriptor>(); // ⚠ Static!!!

        /// <summary>
        /// Temporarily cached Bundle to save state in between map instances
        /// </summary>
        private static Bundle s_bundle; // ⚠ Static!!!

        /// <summary>
        /// Maps each location pin to the native marker drawn for it; marker clicks and pin removal
        /// look markers up here, and the selected-pin and user markers are not kept in it.
        /// </summary>
        private readonly Dictionary<LocationPin, Marker> _locationMarkers;
        /// <summary>
        /// Handed to the native map in OnMapReady as its location source; SetUserLocation pushes
        /// positions into it.
        /// </summary>
        private readonly CustomMapLocationSource _locationSource;

        /// <summary>
        /// True until the first OnLayout; OnMapReady replays a stored region only once this is
        /// false.
        /// </summary>
        private bool _init = true;
        /// <summary>
        /// The element's pin list, captured in OnElementChanged; OnMapReady and a Reset change
        /// re-add markers from it.
        /// </summary>
        private IList<LocationPin> locationPins = null;

        /// <summary>
        /// Selected pin paired with its native marker; the marker is null while the native map does
        /// not exist yet, and OnMapReady creates it then.
        /// </summary>
        private KeyValuePair<Pin, Marker> currentSelectedPin;
        private CustomMap formsMap;
        private GoogleMap googleMap;
        /// <summary>
        /// Last region requested, stored even when the native map is null so OnMapReady can apply
        /// it.
        /// </summary>
        private MapSpan lastMoveToRegion;
        /// <summary>
        /// False means the next camera move is treated as started by this renderer; see
        /// OnCameraMove.
        /// </summary>
        private bool nextCameraChangeIsManual;

        /// <summary>
        /// Created on the first heading or location update once the native map exists, and hidden
        /// until a position is known.
        /// </summary>
        private Marker UserHeadingMarker;

        /// <summary>
        /// Falls back to zero padding while no element is attached.
        /// </summary>
        private Thickness mapPadding => formsMap?.MapPadding ?? new Thickness();

        /// <summary>
        /// Setter only; it writes the static s_bundle, which is shared by every renderer instance.
        /// </summary>
        internal static Bundle Bundle
        {
            set { s_bundle = value; }
        }

        public CustomMapRenderer(Context context)
            : base(context)
        {
            _locationMarkers = new Dictionary<LocationPin, Marker>();
            _locationSource = new CustomMapLocationSource();
        }

        #region ICancelableCallback

        /// <summary>
        /// A cancelled animation leaves the flag set, so further moves count as manual.
        /// </summary>
        void GoogleMap.ICancelableCallback.OnCancel()
        {
            nextCameraChangeIsManual = true;
        }
        /// <summary>
        /// Clears the flag after a finished animation, so the next move event is absorbed rather
        /// than taken as manual.
        /// </summary>
        void GoogleMap.ICancelableCallback.OnFinish()
        {
            nextCameraChangeIsManual = false;
        }

        #endregion

        #region IOnCameraMoveCallback
        public void OnCameraMove()
        {
            // Keeps the element's VisibleRegion in step with the native camera on every move,
            // manual or not.
            UpdateVisibleRegion();

            // A camera move that was not started by this renderer stops following the user
            if (nextCameraChangeIsManual)
            {
                if (formsMap.IsTrackingUser)
                {
                    formsMap.IsTrackingUser = false;
                }
            }
            else
            {
                // Re-arms the flag, so only one move event is absorbed each time the flag is
                // cleared.
                nextCameraChangeIsManual = true;
            }
        }

        #endregion

        #region IOnMapClickListener

        public void OnMapClick(LatLng point)
        {
            // A tap on the map surface, not on a marker, is passed to the element.
            formsMap.OnTapped();
        }
        #endregion

        #region IOnUserLocationChangeListener

        /// <summary>
        /// Moves the user marker to the new position and, while tracking, recenters the camera on
        /// it; SetUserLocation calls this after feeding the location source.
        /// </summary>
        public void OnUserLocationChange(Location location)
        {
            if ((location == null) || (formsMap == null))
            {
                return;
            }

            if (UserHeadingMarker == null)
            {
                CreateUserHeadingMarker();
            }

            if (UserHeadingMarker != null)
            {
                UserHeadingMarker.Position = new LatLng(location.Latitude, location.Longitude);
                UserHeadingMarker.Visible = true;
            }

            // Before the native map is ready there is no marker or camera to move.
            if (formsMap.IsTrackingUser && googleMap != null)
            {
                // A touch in the last two seconds, or one in progress, ends tracking rather than
                // moving the camera under the user's gesture; otherwise the camera pans over 50 ms
                // with this renderer as callback, so OnFinish or OnCancel updates the manual-move
                // flag.
                if (!HasUserTouchedScreen())
                {
                    googleMap.AnimateCamera(CameraUpdateFactory.NewLatLng(UserHeadingMarker.Position), 50, this);
                }
                else
                {
                    formsMap.IsTrackingUser = false;
                }
            }
        }

        #endregion

        protected override MapView CreateNativeControl()
        {
            // Returns the touch-recording view that HasUserTouchedScreen casts Control to.
            return new CustomMapView(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            // Detaches handlers from the previous element so it no longer drives this renderer.
            if (e.OldElement != null)
            {
                var map = (CustomMap)e.OldElement;
                ((System.Collections.ObjectModel.ObservableCollection<LocationPin>)(map.LocationPins)).CollectionChanged -= OnAtmPinCollectionChanged;
                map.PropertyChanged -= FormsMapPropertyChanged;

                MessagingCenter.Unsubscribe<Xamarin.Forms.Maps.Map, MapSpan>(this, MoveMessageName);
                MessagingCenter.Unsubscribe<CustomMap, Position>(this, CenterMessageName);
            }

            if (e.NewElement != null)
            {
                formsMap = (CustomMap)e.NewElement;
                locationPins = formsMap.LocationPins;
                // Only the pin is known here; its marker is created in OnMapReady or on the next
                // SelectedPin change.
                currentSelectedPin = new KeyValuePair<Pin, Marker>(formsMap.SelectedPin, null);

                ((System.Collections.ObjectModel.ObservableCollection<LocationPin>)(formsMap.LocationPins)).CollectionChanged += OnAtmPinCollectionChanged;

                formsMap.PropertyChanged += FormsMapPropertyChanged;

                // Unsubscribing first keeps a renderer that receives a new element from holding
                // two subscriptions; the source argument limits both messages to ones sent by this
                // element.
                MessagingCenter.Unsubscribe<Xamarin.Forms.Maps.Map, MapSpan>(this, MoveMessageName);
                MessagingCenter.Subscribe<Xamarin.Forms.Maps.Map, MapSpan>(this, MoveMessageName, OnMoveToRegion, Element);
                MessagingCenter.Subscribe<CustomMap, Position>(this, CenterMessageName, OnCenterMap, (CustomMap)Element);

                // The native map and its children are hidden from accessibility services; the renderer carries the description
                base.Control.ImportantForAccessibility = Android.Views.ImportantForAccessibility.NoHideDescendants;

                this.ImportantForAccessibility = Android.Views.ImportantForAccessibility.Yes;
                ContentDescription = "Map of ATMs. Refer to ATM List for details";

                DebugHelpers.L("CustomMapRenderer ElementChanged (new)");
            }
        }

        /// <summary>
        /// Turns the element's UserLocation into an Android Location and feeds both the map's
        /// location source and the user marker; nothing happens while UserLocation has no value.
        /// </summary>
        private void SetUserLocation()
        {
            if (_locationSource == null)
            {
                return;
            }
            var location = formsMap.UserLocation;

            if (!location.HasValue)
            {
                return;
            }

            // The provider string only labels the Location; latitude and longitude are the only
            // values copied.
            var nativeLocation = new Location("gps")
            {
                Latitude = location.Value.Latitude,
                Longitude = location.Value.Longitude
            };

            _locationSource.Update(nativeLocation);
            OnUserLocationChange(nativeLocation);
        }

        /// <summary>
        /// Runs once the Google map exists: configures its UI and listeners, applies padding,
        /// replays any stored region, and then creates markers for the selection and for the pins
        /// gathered before the map was ready.
        /// </summary>
        protected override async void OnMapReady(GoogleMap googleMap)
        {
            base.OnMapReady(googleMap);
            this.googleMap = googleMap;

            googleMap.MarkerClick += MapOnMarkerClick;
            
            googleMap.SetOnCameraMoveListener(this);
            googleMap.UiSettings.MyLocationButtonEnabled = false;
            // The built-in location button stays off in every case; only the location layer
            // follows IsShowingUser.
            googleMap.MyLocationEnabled = formsMap.IsShowingUser;
            googleMap.UiSettings.IndoorLevelPickerEnabled = false;
            googleMap.UiSettings.ZoomControlsEnabled = false;
            googleMap.UiSettings.CompassEnabled = false;
            googleMap.SetOnMapClickListener(this);
            googleMap.SetContentDescription("Map of ATMs. Refer to ATM List for details");
            // From here the native location layer takes its positions from _locationSource instead
            // of the device.
            googleMap.SetLocationSource(_locationSource);
            googleMap.SetPadding(ConvertToNativePixels(mapPadding.Left),
                                 ConvertToNativePixels(mapPadding.Top),
                                 ConvertToNativePixels(mapPadding.Right),
                                 ConvertToNativePixels(mapPadding.Bottom));

            DebugHelpers.L("CustomMapRenderer OnMapReady has a bottom padding of {0}dp or {1}px", mapPadding.Bottom, ConvertToNativePixels(mapPadding.Bottom));

            // A region stored before the map existed is applied without animation, but only after
            // the first layout has run.
            if (!_init && lastMoveToRegion != null)
            {
                MoveToRegion(lastMoveToRegion, false);
            }

            if (currentSelectedPin.Key != null)
            {
                var markerOptions = new MarkerOptions();
                markerOptions.SetTitle("Selected pin");
                markerOptions.SetPosition(new LatLng(currentSelectedPin.Key.Position.Latitude, currentSelectedPin.Key.Position.Longitude));
                var marker = googleMap.AddMarker(markerOptions);
                marker.ZIndex = MapPinZIndexConstants.SelectionPin;

                currentSelectedPin = new KeyValuePair<Pin, Marker>(currentSelectedPin.Key, marker);
                DebugHelpers.L("CustomMapRenderer OnMapReady has selected pin at {0},{1}",
                    currentSelectedPin.Key.Position.Latitude, currentSelectedPin.Key.Position.Longitude);
            }

            // Markers for the whole pin list are created here; AddLocationPins returns early
            // without adding anything when NativeMap is null.
            if (locationPins != null)
            {
                AddLocationPins((IList)locationPins);
            }

            // Resumes on the UI thread, where SetUserLocation touches the markers, the camera and
            // the icon cache.
            var locate = await App.CheckLocationWhenInUsePermissionSilently();

            // The stored user location is shown only when the location permission is already
            // granted.
            if (locate)
            {
                SetUserLocation();
            }

            DebugHelpers.L("CustomMapRenderer OnMapReady called", currentSelectedPin.Key);
        }

        /// <summary>
        /// On the first layout only, reapplies the element's padding to the native map if it is
        /// ready, then clears _init so OnMapReady may replay regions.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            DebugHelpers.L("CustomMapRenderer OnLayout init {0}", _init);

            if (_init)
            {
                if (googleMap != null)
                {
                    DebugHelpers.L("CustomMapRenderer OnLayout padding set, bottom padding {0}", mapPadding.Bottom);
                    googleMap.SetPadding(ConvertToNativePixels(mapPadding.Left),
                        ConvertToNativePixels(mapPadding.Top),
                        ConvertToNativePixels(mapPadding.Right),
                        ConvertToNativePixels(mapPadding.Bottom));
                }
                _init = false;
            }

            base.OnLayout(changed, l, t, r, b);
        }

        #region Map user tracking
        /// <summary>
        /// Has the user touched the screen recently? (or are they currently touching the screen?)
        /// </summary>
        /// This stops tracking interrupt the user's interaction with the map. It's a bit hacky, but works.
        /// <returns></returns>
        public bool HasUserTouchedScreen()
        {
            var mapView = (CustomMapView)Control;
            // DateTime ticks are 100 ns, so 20,000,000 ticks is two seconds: a touch 1.5 s ago
            // returns true, and one 3 s ago returns false unless a finger is still down.
            if ((DateTime.UtcNow.Ticks - mapView.lastTouch) < 20000000 || mapView.currentlyBeingTouched)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Map event handlers

        /// <summary>
        /// Recomputes the element's VisibleRegion from the native bounds as a centre plus latitude
        /// and longitude extents; bounds from (8, 17) to (12, 23) give a span centred on the bounds
        /// centre of 4 by 6 degrees.
        /// </summary>
        private void UpdateVisibleRegion()
        {
            var map = googleMap;
            if (map == null)
            {
                return;
            }

            var bounds = map.Projection.VisibleRegion.LatLngBounds;
            var visibleRegion = new MapSpan(new Position(bounds.Center.Latitude, bounds.Center.Longitude),
                bounds.Northeast.Latitude - bounds.Southwest.Latitude,
                bounds.Northeast.Longitude - bounds.Southwest.Longitude);

            // Assigned through reflection by property name; if Element has no such property, prop
            // is null and nothing is set.
            var prop = Element.GetType().GetProperty("VisibleRegion");
            prop?.SetValue(Element, visibleRegion);
        }

        /// <summary>
        /// Finds the location pin whose marker was clicked by scanning the dictionary. When no
        /// entry matches, FirstOrDefault yields a default pair and no event is raised, which is
        /// what happens for the selected-pin and user markers.
        /// </summary>
        private void MapOnMarkerClick(object sender, GoogleMap.MarkerClickEventArgs args)
        {
            var marker = args.Marker;

            var pin = _locationMarkers.FirstOrDefault(kv => kv.Value.Equals(marker));

            if (!pin.Equals(default(KeyValuePair<LocationPin, Marker>)))
            {
                formsMap.OnAtmPinClicked(new LocationPinClickEventArgs { Pin = pin.Key });
            }
        }

        #endregion

        #region Map pin changed event handler

        /// <summary>
        /// Keeps native markers in step with the element's pin collection. Add and Remove mirror
        /// the change, Replace does both, and Reset drops every marker and rebuilds from the whole
        /// captured list; other actions change nothing.
        /// </summary>
        private void OnAtmPinCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddLocationPins(args.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveLocationPins(args.OldItems);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    RemoveLocationPins(args.OldItems);
                    AddLocationPins(args.NewItems);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    foreach (var locationPin in _locationMarkers)
                    {
                        locationPin.Value.Remove();
                    }
                    _locationMarkers.Clear();
                    AddLocationPins((IList)locationPins);
                    break;
            }
        }

        #endregion

        #region Add/Remove map pins
        /// <summary>
        /// Creates one marker per pin, with an icon chosen by the registered image resolver and
        /// resolved to a drawable id, and records it in _locationMarkers. Nothing is added while
        /// NativeMap is null. An exception stops the loop and is only logged, so pins handled
        /// before it keep their markers.
        /// </summary>
        private void AddLocationPins(IList pins)
        {
            try
            {
                var map = NativeMap;

                if (map == null)
                {
                    return;
                }

                foreach (LocationPin pin in pins)
                {
                    var markerOptions = new MarkerOptions();
                    markerOptions.SetPosition(new LatLng(pin.Location.Latitude, pin.Location.Longitude));
                    markerOptions.SetTitle(pin.AccessibilityTitle);

                    // Centred anchor, so the middle of the icon sits on the location.
                    markerOptions.Anchor(.5f, .5f);

                    var imageResolver = DependencyService.Get<ILocationImageResolver>();

                    int drawableId = ResourceManager.GetDrawableId(Context, imageResolver.GetImageFilename(pin.Location));

                    markerOptions.SetIcon(CreateBitmapDescriptorFromDrawableId(drawableId));

                    var marker = map.AddMarker(markerOptions);
                    marker.ZIndex = pin.ZIndex;

                    _locationMarkers.Add(pin, marker);
                }
            }
            catch (System.Exception e)
            {
                DebugHelpers.L("Error adding location pin: " + e.Message);
            }
        }

        /// <summary>
        /// Removes markers for the given pins; pins without a marker are skipped, and nothing
        /// happens while NativeMap is null.
        /// </summary>
        private void RemoveLocationPins(IList pins)
        {
            var map = NativeMap;

            if (map == null)
            {
                return;
            }

            if (_locationMarkers == null)
            {
                return;
            }
            foreach (LocationPin pin in pins)
            {
                Marker marker;
                if (_locationMarkers.TryGetValue(pin, out marker))
                {
                    marker.Remove();
                    _locationMarkers.Remove(pin);
                }
            }
        }

        /// <summary>
        /// Returns the cached descriptor for a drawable id, or builds one. Shape and layer
        /// drawables are drawn into an ARGB bitmap of their intrinsic size, so a 48 by 48 layer
        /// drawable becomes a 48 by 48 px bitmap; other drawables are loaded by resource id. The
        /// cache is static, so descriptors outlive this renderer.
        /// </summary>
        private BitmapDescriptor CreateBitmapDescriptorFromDrawableId(int id)
        {
            if (bitmapCache.ContainsKey(id))
            {
                return bitmapCache[id];
            }

            Drawable drawable;

            // Before Lollipop, the overload without a theme is used.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                drawable = Resources.GetDrawable(id);
            }
            else
            {
                drawable = Resources.GetDrawable(id, Context.Theme);
            }

            BitmapDescriptor descriptor;

            if ((drawable is GradientDrawable) || (drawable is LayerDrawable))
            {
                var bitmap = Bitmap.CreateBitmap(drawable.IntrinsicWidth, drawable.IntrinsicHeight,
                    Bitmap.Config.Argb8888);
                var canvas = new Canvas(bitmap);
                drawable.SetBounds(0, 0, bitmap.Width, bitmap.Height);
                drawable.Draw(canvas);
                // The bitmap is not recycled: the cached descriptor keeps drawing from it.
                descriptor = BitmapDescriptorFactory.FromBitmap(bitmap);
            }
            else
            {
                descriptor = BitmapDescriptorFactory.FromResource(id);
            }
            bitmapCache.Add(id, descriptor);

            return descriptor;
        }
        #endregion


        #region Default Map Behaviours

        #region Centering
        /// <summary>
        /// Handler for the move message; it always animates.
        /// </summary>
        private void OnMoveToRegion(Xamarin.Forms.Maps.Map map, MapSpan span)
        {
            MoveToRegion(span, true);
        }

        /// <summary>
        /// Handler for the center message: pans to the position while keeping the zoom, with this
        /// renderer as callback so the manual-move flag is updated; it is ignored before the map
        /// exists.
        /// </summary>
        private void OnCenterMap(CustomMap map, Position position)
        {
            if (googleMap != null)
            {
                googleMap.AnimateCamera(CameraUpdateFactory.NewLatLng(new LatLng(position.Latitude, position.Longitude)), this);
            }
        }
        #endregion

        #region Move to region

        /// <summary>
        /// Fits the camera to the span with zero padding. The span is stored before the null check
        /// so that a move requested early is replayed by OnMapReady. Latitude goes through
        /// ClampLatitude with 85 and -85, then the corners lie half the extents either side of the
        /// centre: centre (10, 20) with 4 by 6 degrees gives southwest (8, 17) and northeast (12,
        /// 23).
        /// </summary>
        private void MoveToRegion(MapSpan span, bool animate)
        {
            var map = NativeMap;
            lastMoveToRegion = span;

            if (map == null)
            {
                return;
            }

            span = span.ClampLatitude(85, -85);

            var ne = new LatLng(span.Center.Latitude + (span.LatitudeDegrees / 2),
                span.Center.Longitude + (span.LongitudeDegrees / 2));

            var sw = new LatLng(span.Center.Latitude - (span.LatitudeDegrees / 2),
                span.Center.Longitude - (span.LongitudeDegrees / 2));

            var update = CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(sw, ne), 0);

            try
            {
                if (animate)
                {
                    // Only the animated path reports back through OnFinish or OnCancel.
                    map.AnimateCamera(update, this);
                }
                else
                {
                    map.MoveCamera(update);
                }
            }
            catch (IllegalStateException ex)
            {
                // An IllegalStateException from the camera call is logged, and the camera stays
                // where it was.
                DebugHelpers.L("MoveToRegion exception: " + ex);

                Android.Util.Log.Warn(" Sample App - CustomMapRenderer",
                    string.Format("MoveToRegion exception: {0}", ex));
            }
        }

        #endregion
        #endregion

        #region User heading/tracking map marker methods

        /// <summary>
        /// Adds the user marker at (0, 0), hidden, with the person icon anchored at its bottom
        /// centre and flat, so Rotation turns it with the map. Does nothing while NativeMap is
        /// null, which leaves UserHeadingMarker null for a later attempt.
        /// </summary>
        private void CreateUserHeadingMarker()
        {
            if (NativeMap == null)
            {
                DebugHelpers.L("No native map set/ used");
                return;
            }

            var markerOptions = new MarkerOptions();
            markerOptions.SetPosition(new LatLng(0, 0));
            markerOptions.SetIcon(CreateBitmapDescriptorFromDrawableId(Resource.Drawable.map_pin_person));
            markerOptions.Anchor(.5f, 1f);
            markerOptions.SetRotation(0);
            markerOptions.Flat(true);

            UserHeadingMarker = NativeMap.AddMarker(markerOptions);
            UserHeadingMarker.ZIndex = MapPinZIndexConstants.UserHeading;
            UserHeadingMarker.Visible = false;
        }
        #endregion

        #region Data bindings
        /// <summary>
        /// Applies element property changes to the native map; each branch handles one property,
        /// and any other property is ignored.
        /// </summary>
        private void FormsMapPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CustomMap.UserHeadingProperty.PropertyName)
            {
                if (UserHeadingMarker == null)
                {
                    CreateUserHeadingMarker();
                }
                if (UserHeadingMarker != null)
                {
                    // UserHeading is written straight into the marker's Rotation.
                    UserHeadingMarker.Rotation = formsMap.UserHeading;
                }
            }
            else if (e.PropertyName == Xamarin.Forms.Maps.Map.IsShowingUserProperty.PropertyName)
            {
                if (googleMap != null)
                {
                    googleMap.UiSettings.MyLocationButtonEnabled = false;
                    googleMap.MyLocationEnabled = formsMap.IsShowingUser;
                }
            }
            else if (e.PropertyName == CustomMap.MapPaddingProperty.PropertyName)
            {
                googleMap?.SetPadding(ConvertToNativePixels(mapPadding.Left), 
                    ConvertToNativePixels(mapPadding.Top),
                    ConvertToNativePixels(mapPadding.Right),
                    ConvertToNativePixels(mapPadding.Bottom));
            }
            else if (e.PropertyName == CustomMap.SelectedPinProperty.PropertyName)
            {
                // A null selection removes the marker; a pin not equal to the current one replaces
                // it; an equal pin keeps it. Without a native map, the new pin is stored with a
                // null marker and OnMapReady draws it later.
                if (formsMap.SelectedPin == null)
                {
                    currentSelectedPin.Value?.Remove();
                    currentSelectedPin = new KeyValuePair<Pin, Marker>(null, null);
                    DebugHelpers.L("CustomMapRenderer Removing selected pin");
                }
                else if (!formsMap.SelectedPin.Equals(currentSelectedPin.Key))
                {
                    currentSelectedPin.Value?.Remove();

                    var markerOptions = new MarkerOptions();
                    markerOptions.SetTitle("Selected pin");
                    markerOptions.SetPosition(new LatLng(formsMap.SelectedPin.Position.Latitude, formsMap.SelectedPin.Position.Longitude));
                    var marker = googleMap?.AddMarker(markerOptions);
                    if (marker != null)
                    {
                        marker.ZIndex = MapPinZIndexConstants.SelectionPin;
                    }
                    
                    currentSelectedPin = new KeyValuePair<Pin, Marker>(formsMap.SelectedPin, marker);
                    DebugHelpers.L("CustomMapRenderer New selected pin {0}", formsMap.SelectedPin?.ToString());
                }
                else
                {
                    DebugHelpers.L("CustomMapRenderer Selected pin unchanged {0}", formsMap.SelectedPin?.ToString());
                }
            }
            else if (e.PropertyName == CustomMap.UserLocationProperty.PropertyName)
            {
                SetUserLocation();
            }
        }
        #endregion

        #region Util
        /// <summary>
        /// Converts dp to whole device pixels, rounding up: at density 2.625, 4 dp is 10.5 px and
        /// becomes 11.
        /// </summary>
        private int ConvertToNativePixels(double dp)
        {
            return ConvertToNativePixels((float) dp);
        }

        private int ConvertToNativePixels(float dp)
        {
            return System.Convert.ToInt32(System.Math.Ceiling(Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, dp, Context.Resources.DisplayMetrics)));
        }
        #endregion

        /// <summary>
        /// When disposing with an element attached, removes the same handlers that OnElementChanged
        /// added, so the element and the messaging center stop calling into this renderer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                ((System.Collections.ObjectModel.ObservableCollection<LocationPin>)((CustomMap) Element).LocationPins).CollectionChanged -= OnAtmPinCollectionChanged;
                Element.PropertyChanged -= FormsMapPropertyChanged;
                MessagingCenter.Unsubscribe<Xamarin.Forms.Maps.Map, MapSpan>(this, MoveMessageName);
                MessagingCenter.Unsubscribe<CustomMap, Position>(this, CenterMessageName);
            }

            base.Dispose(disposing);
        }
    }
}
