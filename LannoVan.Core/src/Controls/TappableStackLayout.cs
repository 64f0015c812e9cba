/*
 * A StackLayout that adds its own tap recognizer at construction and passes each tap on through a
 * Tapped event.
 */
using System;
using Xamarin.Forms;

namespace LannoVan.Core.Controls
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
            // The sender is the layout rather than the recognizer, and the recognizer's arguments
            // are replaced by EventArgs.Empty.
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }
}
