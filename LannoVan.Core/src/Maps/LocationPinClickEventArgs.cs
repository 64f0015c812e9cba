/*
 * Event data naming the LocationPin that was clicked, raised through CustomMap.OnAtmPinClicked.
 */
using System;

namespace LannoVan.Core.Maps
{
    public class LocationPinClickEventArgs : EventArgs
    {
        public LocationPin Pin { get; set; }
    }
}
