/*
 * Major version numbers of iOS 14 and Android 11, as integers.
 */
namespace LannoVan.Constants
{
    public static class PhoneVersionConstants
    {
        public static int iOS_14 = 14;
        public static int Android_11 = 11;
    }
}
