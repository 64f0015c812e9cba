/*
 * Extension overloads let an Events value be tracked with optional string properties and numeric
 * measurements. Each shorter overload passes null for the dictionaries it lacks to the full
 * overload.
 */
using System.Collections.Generic;

namespace LannoVan.Core.Metrics
{
    public static class MetricExtensions
    {
        public static void Track(this Events type)
        {
            Track(type, null, null);
        }

        public static void Track(this Events type, Dictionary<string, string> properties)
        {
            Track(type, properties, null);
        }

        public static void Track(this Events type, Dictionary<string, double> measurements)
        {
            Track(type, null, measurements);
        }

        public static void Track(this Events type, Dictionary<string, string> properties, Dictionary<string, double> measurements)
        {

        }
    }
}
