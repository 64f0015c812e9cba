/*
 * Turns a resource path into the name the running platform uses, stripping folder and extension
 * only on Android.
 */
using Xamarin.Forms;

namespace LannoVan.Utilities
{
    public static class Resource
    {
        public static string GetName(string resource)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return resource;
                case Device.Android:
                    // For example, "images/logo.png" becomes "logo".
                    return System.IO.Path.GetFileNameWithoutExtension(resource);
                default:
                    return resource;
            }
        }
    }
}
