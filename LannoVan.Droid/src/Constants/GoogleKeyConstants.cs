/*
 * Holds the manifest meta-data key for the Maps API key, the default Maps web base address, and
 * the country codes that place searches are limited to.
 */
using System.Collections.Generic;

namespace LannoVan.Droid.Constants
{
    public class GoogleKeyConstants
    {
        public const string ApiKey = "com.google.android.geo.API_KEY";
        public const string GoogleUri = "https://maps.googleapis.com/maps/";

        public static readonly List<string> CountryLock = new List<string>
        {
            "GB", //United Kingdom
            "GG", //Guernsey
            "IM", //Isle of Man
            "JE", //Jersey
            "GI"  //Gibraltar
        };
    }
}
