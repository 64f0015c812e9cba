/*
 * Presents one ATM on the detail screen, turning the Atm record held by the shared detail base
 * into display strings and colours. Most properties branch on the Type code. "ATM_CT" marks a
 * cash-at-the-till point: its heading is built from its charge and its own Title moves down into
 * the premises line, while other types show their fields directly. Every value is recomputed from
 * Location on each read, and nothing in this class raises change notifications itself.
 */
using System;
using System.Linq;
using LannoVan.Api.Entities;
using LannoVan.Constants;
using LannoVan.Database;
using LannoVan.Maps;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.ViewModels.Details
{
    public class AtmDetailViewModel : LocationDetailViewModel
    {
        public AtmDetailViewModel(Atm location, Position userLastPosition, float userHeading, AtmSettingsViewModel settingsViewModel, FavouritesRepository favouritesRepository, ILocationImageResolver locationImageResolver)
            : base(location, userLastPosition, userHeading, settingsViewModel, favouritesRepository, locationImageResolver)
        {
        }

        /// <summary>
        /// Hides the base property with a typed view. The as-cast yields null when the base holds
        /// something other than an Atm.
        /// </summary>
        public new Atm Location => base.Location as Atm;

        /// <summary>
        /// For cash-at-the-till points the heading is built from the charge rather than taken from
        /// Title, so a charge of 0 reads "Cash at the till (Free to Use)".
        /// </summary>
        public string Title => Location.Type switch
        {
            "ATM_CT" => $"Cash at the till {(Location.Charge > 0 ? "(Pay to Use)" : "(Free to Use)")}",
            _ => Location.Title
        };

        /// <summary>
        /// Pairs with Title. When the heading is generated, the record's Title becomes the premises
        /// line instead.
        /// </summary>
        public string Premises => Location.Type switch
        {
            "ATM_CT" => Location.Title,
            _ => Location.Premises
        };

        /// <summary>
        /// Charge is divided by 100 to give pounds, so 185 reads "Charge: £1.85". Zero or less
        /// reads "Free to use".
        /// </summary>
        public string ChargeText => Location.Charge > 0 ? $"Charge: £{Location.Charge / 100.0:0.00}" : "Free to use";

        public Color ChargeColor
        {
            get
            {
                // The arms are tried in order, so each type's charged case must come before its
                // free case. An unrecognised type falls back to a fixed colour.
                return Location switch
                {
                    { Type: "ATM" } when Location.Charge > 0 => Color.FromHex(HexColourConstants.PayToUseAtm),
                    { Type: "ATM" } => Color.FromHex(HexColourConstants.FreeToUseAtm),
                    { Type: "ATM_CT" } when Location.Charge > 0 => Color.FromHex(HexColourConstants.PayToUseCT),
                    { Type: "ATM_CT" } => Color.FromHex(HexColourConstants.FreeToUseCT),
                    _ => Color.FromHex("000000ff")
                };
            }
        }

        public string FullAddress
        {
            get
            {
                switch (Location.Type)
                {
                    case "ATM_CT":
                        // Blank parts are dropped and the rest are trimmed, one per line.
                        // Cash-at-the-till points also lead with Premises, so Premises "Shop",
                        // Street " High St " and an empty Address yield "Shop\nHigh St".
                        return string.Join("\n", new[] { Location.Premises, Location.Street, Location.Address, Location.Town, Location.County, Location.PostCode }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
                    default:
                        return string.Join("\n", new[] { Location.Street, Location.Address, Location.Town, Location.County, Location.PostCode }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
                }
            }
        }

        /// <summary>
        /// The charge only chooses the word, so a charged point reads as the cash-at-the-till text
        /// followed by "pay to use service".
        /// </summary>
        public string CashbackAtTillService => $"{LinkConstants.CashAtTheTill} {(Location.Charge > 0 ? "pay" : "free")} to use service";

        /// <summary>
        /// Any capability other than None counts, whatever DepositDenomination holds.
        /// </summary>
        public bool IsDepositCapable => Location.DepositCapability != AtmDepositCapabilityType.None;

        public string DepositCapabilitiesText
        {
            get
            {
                // An unlisted denomination returns null rather than empty text.
                switch (Location.DepositDenomination)
                {
                    case AtmDepositDenomination.CoinsOnly:
                        return "Deposit capable (coins only)";
                    case AtmDepositDenomination.NotesAndCoins:
                        return "Deposit capable (notes and coins)";
                    case AtmDepositDenomination.NotesOnly:
                        return "Deposit capable (notes only)";
                    default:
                        return null;
                }
            }
        }

        public string WhatIsText => LinkConstants.WhatIsText;

        public string CashText => LinkConstants.CashAtTheTill;
    }
}
