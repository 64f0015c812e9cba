/*
 * Maps a location to its pin image name and its map z-index, choosing by runtime type and, for
 * ATMs, by Type, deposit capability and withdrawal charge. Both methods use switch cases in which
 * the first match wins, so the order of the cases sets precedence. An unknown type, or null,
 * throws in GetImageFilename but gets the default z-index in GetZIndex.
 */
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Constants;
using LannoVan.Core.Maps;
using System;

namespace LannoVan.Droid.Maps
{
    public class LocationImageResolver : ILocationImageResolver
    {
        public string GetImageFilename(LocationBase location)
        {
            switch (location)
            {
                // ATM_CT is checked first, so it wins over deposit capability; for example, Type
                // ATM_CT with WithdrawDepositCapable and a charge of 1.5 gives atm_ct_charge.
                case Atm atm when location.Type == "ATM_CT" && atm.WithdrawalCharge > 0:
                    return "atm_ct_charge";
                case Atm atm when location.Type == "ATM_CT":
                    return "atm_ct_no_charge";
                // Deposit-only terminals, then ATMs that take deposits too, split by charge.
                case Atm atm when atm.DepositCapability == AtmDepositCapability.DepositCapable:
                    return "atm_deposit";
                case Atm atm when atm.DepositCapability == AtmDepositCapability.WithdrawDepositCapable && atm.WithdrawalCharge > 0:
                    return "atm_deposit_charge";
                case Atm atm when atm.DepositCapability == AtmDepositCapability.WithdrawDepositCapable:
                    return "atm_deposit_no_charge";
                // Only Type ATM picks the charging icon here; a charging Atm of any other Type
                // falls through to atm_no_charge, while GetZIndex gives it PayToUseAtm.
                case Atm atm when location.Type == "ATM" && atm.WithdrawalCharge > 0:
                    return "atm_charge";
                // Any remaining Atm ends here, whatever its Type.
                case Atm atm:
                    return "atm_no_charge";
                case PostOffice post:
                    return "post_office";
                case BankingHubs hub:
                    return "banking_hubs_icon";
                case JalmelioCashbackPoint point:
                    return "jalmelio_cashback_point_icon";
                default:
                    throw new ArgumentException("Unsupported location type", nameof(location));
            }
        }

        public int GetZIndex(LocationBase location)
        {
            // Same case order as GetImageFilename; a charge of zero or less counts as free.
            switch (location)
            {
                case Atm atm when location.Type == "ATM_CT" && atm.WithdrawalCharge > 0:
                    return MapPinZIndexConstants.PayToUseCT;
                case Atm atm when location.Type == "ATM_CT" && atm.WithdrawalCharge <= 0:
                    return MapPinZIndexConstants.FreeToUseCT;
                // Deposit-only units get the same rank whether or not they charge.
                case Atm atm when atm.DepositCapability == AtmDepositCapability.DepositCapable:
                    return MapPinZIndexConstants.AtmDeposit;
                case Atm atm when atm.DepositCapability == AtmDepositCapability.WithdrawDepositCapable && atm.WithdrawalCharge > 0:
                    return MapPinZIndexConstants.PayToUseAtmWithDeposit;
                case Atm atm when atm.DepositCapability == AtmDepositCapability.WithdrawDepositCapable:
                    return MapPinZIndexConstants.FreeToUseAtmWithDeposit;
                case Atm atm when atm.WithdrawalCharge > 0:
                    return MapPinZIndexConstants.PayToUseAtm;
                case Atm atm when atm.WithdrawalCharge <= 0:
                    return MapPinZIndexConstants.FreeToUseAtm;
                case PostOffice post:
                    return MapPinZIndexConstants.PostOffice;
                case BankingHubs hub:
                    return MapPinZIndexConstants.BankingHubs;
                case JalmelioCashbackPoint point:
                    return MapPinZIndexConstants.JalmelioCashbackPoint;
                default:
                    // Unknown types and null fall here instead of throwing.
                    return MapPinZIndexConstants.DefaultValue;
            }
        }

        /// <summary>
        /// Every pin image is drawn 24 units high, as wide as the list shows it.
        /// </summary>
        public string GetImageHeight(LocationBase location) => "24";
    }
}
