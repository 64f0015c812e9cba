/*
 * Adapts pushed positions to the Google Maps location-source interface. The map hands over a
 * listener on Activate and clears it on Deactivate, and Update forwards a location only while a
 * listener is held.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Java.Lang;

namespace LannoVan.Droid
{
    internal class CustomMapLocationSource: Object, ILocationSource
    {
        private ILocationSourceOnLocationChangedListener _listener;

        protected override void Dispose(bool disposing)
        {
            _listener = null;
            base.Dispose(disposing);
        }

        #region ILocationSource members
        public void Activate(ILocationSourceOnLocationChangedListener listener)
        {
            _listener = listener;
        }

        public void Deactivate()
        {
            _listener = null;
        }

        public void Update(Location location)
        {
            _listener?.OnLocationChanged(location);
        }

        #endregion
    }
}
