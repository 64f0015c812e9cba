/*
 * Gives each map pin kind an integer z-index, each one more than the field above it. The chain
 * runs from DefaultValue 0 through AtmDeposit 1 and PostOffice 4 up to UserPin 13, so fields lower
 * in the list rank higher.
 */
namespace LannoVan.Core.Constants
{

    public static class MapPinZIndexConstants
    {
        /// <summary>
        /// A field inserted mid-chain shifts every later value by one. It must also be declared
        /// below the field it adds to, or it reads that field as 0.
        /// </summary>
        public static int DefaultValue = 0;
        public static int AtmDeposit = DefaultValue + 1;
        public static int JalmelioCashbackPoint = AtmDeposit + 1;
        public static int BankingHubs = JalmelioCashbackPoint + 1;
        public static int PostOffice = BankingHubs + 1;
        public static int PayToUseCT = PostOffice + 1;
        public static int PayToUseAtm = PayToUseCT + 1;
        public static int PayToUseAtmWithDeposit = PayToUseAtm + 1;
        public static int FreeToUseCT = PayToUseAtmWithDeposit + 1;
        public static int FreeToUseAtm = FreeToUseCT + 1;
        public static int FreeToUseAtmWithDeposit = FreeToUseAtm + 1;
        public static int SelectionPin = FreeToUseAtmWithDeposit + 1;
        public static int UserHeading = SelectionPin + 1;
        public static int UserPin = UserHeading + 1;

    }
}
