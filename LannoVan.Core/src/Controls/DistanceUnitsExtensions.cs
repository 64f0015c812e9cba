/*
 * Maps free-text unit names to the DistanceUnits enum and lists the enum's member names, so the
 * list can be shown as text and a chosen entry turned back into a value.
 */
using System;
using System.Collections.Generic;
using LannoVan.Core.ViewModels;
using Xamarin.Forms;

namespace LannoVan.Core.Controls
{
    public static class DistanceUnitsExtensions
    {
        public static DistanceUnits GetDistanceUnitsFromName(string name)
        {
            // Matching is a case-insensitive substring test, checked in order: "Kilometers"
            // lowercases to "kilometers", which lacks "miles" and "km" but contains "meters", so
            // it gives Kilometers. A null name throws on ToLower, and any name that matches
            // nothing falls through to Miles.
            if (name.ToLower().Contains("miles"))
            {
                return DistanceUnits.Miles;
            }
            else if (name.ToLower().Contains("km") || name.ToLower().Contains("meters"))
            {
                return DistanceUnits.Kilometers;
            }
            return DistanceUnits.Miles;
        }

        /// <summary>
        /// One entry per enum member in declaration order, using the member names, which
        /// GetDistanceUnitsFromName maps back.
        /// </summary>
        public static List<string> ReturnAllAsList()
        {
            List<string> distanceUnitsOptions = new List<string>();

            foreach (DistanceUnits units in Enum.GetValues(typeof(DistanceUnits)))
            {
                distanceUnitsOptions.Add(units.ToString());
            }

            return distanceUnitsOptions;
        }
    }
}
