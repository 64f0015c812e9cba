/*
 * Holds the major OS version numbers 14 for iOS and 11 for Android.
 */
namespace LannoVan.Core.Constants
{
    public static class PhoneVersionConstants
    {
        public static int iOS_14 = 14;
        public static int Android_11 = 11;
    }
}
