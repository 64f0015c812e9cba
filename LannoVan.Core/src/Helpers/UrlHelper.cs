using System;

namespace LannoVan.Core.Helpers
{
    public static class UrlHelper
    {
        /// <summary>
        /// The host of an absolute URL, e.g. "www.northway.example" for
        /// "https://www.northway.example".
        /// </summary>
        public static string GetDomain(string url) => new Uri(url).Host;
    }
}
