/*
 * Makes a stack layout raise its own Tapped event, using a tap recognizer that is added in the
 * constructor and forwarded to that event.
 */
using System;

using Xamarin.Forms;

namespace LannoVan.Controls
{
    public class TappableStackLayout : StackLayout
    {
        private readonly TapGestureRecognizer tapGestureRecognizer;

        public TappableStackLayout()
        {
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnTapped;
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        public event EventHandler Tapped;

        public void OnTapped(object source, EventArgs args)
        {
            // The sender is always this layout, and the recognizer's arguments are dropped.
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }
}
