/*
 * Declares the geofence priority levels, named from balanced power through lowest accuracy, and
 * the transition kinds Entered, Exited, Stayed and Unknown.
 */
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace LannoVan.Core.Plugins.Geofence
{
    public enum GeofencePriority
    {
        BalancedPower,
        HighAccuracy,
        AcceptableAccuracy,
        MediumAccuracy,
        LowAccuracy,
        LowestAccuracy
    }

    public enum GeofenceTransition
    {
        Entered,
        Exited,
        Stayed,
        Unknown
    }
}
