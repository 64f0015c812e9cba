/*
 * Drives the geofence implementation with explicit positions and times, records the region
 * transitions it reports, and checks the great-circle distance of Position.
 * CrossGeofence.Initialize registers the listener by type, so the listener writes into a static
 * list that the test clears first and reads afterwards.
 */
using System;
using System.Collections.Generic;
using LannoVan.Core.Maps;
using LannoVan.Core.Plugins.Geofence;
using Plugin.Geolocator;
using Xamarin.Forms.Maps;
using Xunit;

namespace LannoVan.Tests
{
    /// <summary>
    /// Tests in one xUnit collection don't run in parallel, which keeps the static results list to
    /// one writer at a time.
    /// </summary>
    [Collection("App in this process")]
    public class GeofenceTests
    {
        class RecordingListener : IGeofenceListener
        {
            public static readonly List<GeofenceResult> Results = new List<GeofenceResult>();

            public void OnMonitoringStarted(string identifier) { }
            public void OnMonitoringStopped() { }
            public void OnMonitoringStopped(string identifier) { }
            public void OnRegionStateChanged(GeofenceResult result) => Results.Add(result);
            public void OnError(string error) { }
            public void OnAppStarted() { }
            public void OnLocationChanged(GeofenceLocation location) { }
        }

        [Fact]
        public void PositionsGiveEnteredStayedAndExitedOncePerVisit()
        {
            CrossGeofence.Initialize<RecordingListener>();
            RecordingListener.Results.Clear();
            var geofence = new GeofenceImplementation(CrossGeolocator.Current);
            geofence.StartMonitoring(new GeofenceCircularRegion("ATM/A1", 51.5, -0.12, 100));
            var start = new DateTime(2026, 12, 14, 12, 0, 0, DateTimeKind.Utc);

            // With a 100 m radius, 0.01 degrees of latitude (about 1.1 km) is outside and 0.0005
            // degrees (about 56 m) is inside, so the second position gives Entered.
            geofence.CheckPosition(51.51, -0.12, start);                     // about 1.1 km away
            geofence.CheckPosition(51.5005, -0.12, start.AddSeconds(10));   // about 56 m away
            geofence.CheckPosition(51.5004, -0.12, start.AddSeconds(20));
            // Still being inside three minutes after the start gives one Stayed; the position at
            // four minutes adds no second one.
            geofence.CheckPosition(51.5004, -0.12, start.AddMinutes(3));
            geofence.CheckPosition(51.5004, -0.12, start.AddMinutes(4));
            // Going back outside gives Exited, which ends the visit with one event of each kind.
            geofence.CheckPosition(51.51, -0.12, start.AddMinutes(5));

            Assert.Equal(new[] { GeofenceTransition.Entered, GeofenceTransition.Stayed, GeofenceTransition.Exited },
                RecordingListener.Results.ConvertAll(r => r.Transition));
            Assert.All(RecordingListener.Results, r => Assert.Equal("ATM/A1", r.RegionId));

            geofence.StopMonitoring("ATM/A1");
            Assert.False(geofence.IsMonitoring);
            // After monitoring stops, even the region's exact centre adds no result, so the count
            // stays at 3.
            geofence.CheckPosition(51.5, -0.12, start.AddMinutes(6));
            Assert.Equal(3, RecordingListener.Results.Count);
        }

        [Fact]
        public void DistanceFromIsTheGreatCircleDistance()
        {
            // One degree of latitude is about 111.2 km on the mean-radius sphere.
            Assert.Equal(111195, new Position(51, 0).DistanceFrom(new Position(52, 0)).Meters, 0);
        }
    }
}
