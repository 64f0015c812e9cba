/*
 * Draw-order values for map pins. A higher number sits above a lower one, so the user's own pin is
 * on top of everything.
 */
namespace LannoVan.Constants
{
    public static class MapPinZIndexConstants
    {
        public static int DefaultValue = 0;
        public static int PostOffice = 1;
        public static int PayToUseCT = 2;
        public static int PayToUseAtm = 3;
        public static int FreeToUseCT = 4;
        public static int FreeToUseAtm = 5;
        public static int SelectionPin = 6;
        public static int UserHeading = 7;
        public static int UserPin = 8;

    }
}
