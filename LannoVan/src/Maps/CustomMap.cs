/*
 * Map control for location pins, starting at MapPage.UkExtent. It adds two-way bindable properties
 * for heading, user tracking, padding, selected pin and user location. It replaces the base Pins
 * collection with an observable LocationPins collection. Pin clicks and taps are raised through
 * public On methods. Centering is requested by sending a "CenterMap" MessagingCenter message with
 * this map as sender, so any subscriber must listen for that key and sender type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.Maps
{
    public class CustomMap : Map
    {
        private MapSpan visibleRegion;
        private readonly ObservableCollection<LocationPin> locationPins = new ObservableCollection<LocationPin>();

        /// <summary>
        /// The "new" modifier hides an inherited member of the same name.
        /// </summary>
        public static new readonly BindableProperty UserHeadingProperty = BindableProperty.Create(nameof(UserHeading), typeof(float), typeof(CustomMap), 0.0f, BindingMode.TwoWay);
        public static readonly BindableProperty IsTrackingUserProperty = BindableProperty.Create(nameof(IsTrackingUser), typeof(bool), typeof(CustomMap), false, BindingMode.TwoWay);
        public static readonly BindableProperty MapPaddingProperty = BindableProperty.Create(nameof(MapPadding), typeof(Thickness), typeof(CustomMap), new Thickness(0), BindingMode.TwoWay);
        public static readonly BindableProperty SelectedPinProperty = BindableProperty.Create(nameof(SelectedPin), typeof(Pin), typeof(CustomMap), null, BindingMode.TwoWay);
        /// <summary>
        /// Nullable, so null means no known user location; that is also the default.
        /// </summary>
        public static readonly BindableProperty UserLocationProperty = BindableProperty.Create(nameof(UserLocation), typeof(Position?), typeof(CustomMap), null, BindingMode.TwoWay);

        public CustomMap()
            : base(MapPage.UkExtent)
        {
        }

        /// <summary>
        /// Any use of this property fails to compile. Each read returns a fresh empty list, so pins
        /// added through it are lost.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Obsolete("Replaced by SelectedPin/LocationPins", true)]
        public new IList<Pin> Pins
        {
            get
            {
                return new List<Pin>();
            }
        }
        /// <summary>
        /// Callers add and remove pins here; being an ObservableCollection, it raises change
        /// notifications for anything listening.
        /// </summary>
        public IList<LocationPin> LocationPins => locationPins;

        public float UserHeading
        {
            get => (float)GetValue(UserHeadingProperty);
            set => SetValue(UserHeadingProperty, value);
        }

        public bool IsTrackingUser
        {
            get => (bool)GetValue(IsTrackingUserProperty);
            set => SetValue(IsTrackingUserProperty, value);
        }

        public Thickness MapPadding
        {
            get => (Thickness)GetValue(MapPaddingProperty);
            set => SetValue(MapPaddingProperty, value);
        }

        public Pin SelectedPin
        {
            get => (Pin)GetValue(SelectedPinProperty);
            set => SetValue(SelectedPinProperty, value);
        }

        public Position? UserLocation
        {
            get => (Position?)GetValue(UserLocationProperty);
            set => SetValue(UserLocationProperty, value);
        }

        public event EventHandler<LocationPinClickEventArgs> LocationPinClicked;

        public event EventHandler Tapped;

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
            // The message carries the position as its argument; nothing happens unless a
            // subscriber exists.
            MessagingCenter.Send(this, "CenterMap", position);
        }

        public void InternalSetVisibleRegion(MapSpan newValue)
        {
        }
    }
}
