/*
 * Extends the Xamarin.Forms map with the app's own pin list, bindable properties for user heading,
 * tracking, padding, selected pin and user location, and events that outside code raises through
 * public methods. The map never detects pin clicks or taps itself; callers report them through
 * OnAtmPinClicked and OnTapped. Centring is only broadcast through MessagingCenter, so whatever
 * subscribes to that message does the actual camera move.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.Core.Maps
{
    public class CustomMap : Xamarin.Forms.Maps.Map
    {
        /// <summary>
        /// Raised only when some caller invokes OnAtmPinClicked; with no handlers attached the call
        /// does nothing.
        /// </summary>
        public event EventHandler<LocationPinClickEventArgs> LocationPinClicked;

        public event EventHandler Tapped;

        /// <summary>
        /// LocationPins hands out this same collection instance, and the readonly field means it is
        /// never replaced, so collection-change observers stay attached for the map's lifetime.
        /// </summary>
        readonly ObservableCollection<LocationPin> locationPins = new ObservableCollection<LocationPin>();
        private MapSpan visibleRegion;

        /// <summary>
        /// The base constructor receives MapPage.UkExtent as the initial visible span.
        /// </summary>
        public CustomMap() : base(MapPage.UkExtent)
        {
        }


        /// <summary>
        /// Marking this obsolete with error set to true makes any use a compile error. The getter
        /// builds a new empty list on every read, so anything added to it is lost.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Obsolete("Replaced by SelectedPin/LocationPins", true)]
        public new IList<Pin> Pins { get { return new List<Pin>(); } }

        public IList<LocationPin> LocationPins { get { return locationPins; } }

        public static readonly BindableProperty UserHeadingProperty =
            BindableProperty.Create(
                nameof(UserHeading), typeof(float), typeof(CustomMap),
                default(float));

        public float UserHeading
        {
            get => (float)GetValue(UserHeadingProperty);
            set => SetValue(UserHeadingProperty, value);
        }

        public static readonly BindableProperty IsTrackingUserProperty =
            BindableProperty.Create(
                nameof(IsTrackingUser), typeof(bool), typeof(CustomMap),
                default(bool));

        public bool IsTrackingUser
        {
            get => (bool)GetValue(IsTrackingUserProperty);
            set => SetValue(IsTrackingUserProperty, value);
        }

        public static readonly BindableProperty MapPaddingProperty =
           BindableProperty.Create(
               nameof(MapPadding), typeof(Thickness), typeof(CustomMap),
               new Thickness(0));

        public Thickness MapPadding
        {
            get => (Thickness)GetValue(MapPaddingProperty);
            set => SetValue(MapPaddingProperty, value);
        }

        /// <summary>
        /// The selected pin.
        /// </summary>
        public static readonly BindableProperty SelectedPinProperty = BindableProperty.Create(
            nameof(SelectedPin), typeof(Pin), typeof(CustomMap),
            null);

        /// <summary>
        /// The selected pin.
        /// </summary>
        public Pin SelectedPin
        {
            get => (Pin)GetValue(SelectedPinProperty);
            set => SetValue(SelectedPinProperty, value);
        }

        /// <summary>
        /// The user location.
        /// </summary>
        public static readonly BindableProperty UserLocationProperty = BindableProperty.Create(
            nameof(UserLocation), typeof(Position?), typeof(CustomMap),
            null);

        /// <summary>
        /// The user location.
        /// </summary>
        public Position? UserLocation
        {
            // Nullable, and null by default until a location is assigned.
            get => (Position?)GetValue(UserLocationProperty);
            set => SetValue(UserLocationProperty, value);
        }

        public void OnAtmPinClicked(LocationPinClickEventArgs e)
        {
            LocationPinClicked?.Invoke(this, e);
        }

        public void OnTapped()
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }

        public void CenterMap(Position position)
        {
            // Sends a "CenterMap" message with this map as sender and the position as payload.
            // Only subscribers registered for that message and sender type receive it.
            MessagingCenter.Send<CustomMap, Position>(this, "CenterMap", position);
        }

        public void InternalSetVisibleRegion(MapSpan newValue)
        {
        }
    }
}
