/*
 * Maps an image resource name to the form each platform expects. iOS and any other platform keep
 * the name unchanged, while Android drops any directory and the extension, so "a/logo.png" becomes
 * "logo".
 */
using System.IO;
using Xamarin.Forms;

namespace LannoVan.Core.Utilities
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
                    
                    return Path.GetFileNameWithoutExtension(resource);
                default:
                    return resource;
            }
        }
    }
}
