/*
 * Presents one ATM record to a detail screen as ready-made strings, colours, flags and icon names,
 * each computed on read from the Atm held by the base LocationDetailViewModel. The Type value
 * "ATM_CT" switches several properties to a cash-at-the-till layout: a fixed heading as the title,
 * the record's own title as premises, and premises added to the address. Withdrawal and deposit
 * charges are held as whole hundredths and divided by 100 for display. Nothing is cached and no
 * change notifications are raised here, so every value reflects the record at the moment it is
 * read.
 */
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Constants;
using LannoVan.Core.Database;
using LannoVan.Core.Maps;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.Core.ViewModels.Details
{
    public class AtmDetailViewModel : LocationDetailViewModel
    {
        public AtmDetailViewModel(Atm location, 
                                  Position userLastPosition, 
                                  float userHeading, 
                                  AtmSettingsViewModel settingsViewModel, 
                                  FavouritesRepository favouritesRepository,
                                  ILocationImageResolver locationImageResolver)
            : base(location, userLastPosition, userHeading, settingsViewModel, favouritesRepository, locationImageResolver)
        {

        }

        /// <summary>
        /// Casts the base location back to Atm. The constructor only passes an Atm to the base, and
        /// the getters below dereference this without a null check.
        /// </summary>
        public Atm Location => base.Location as Atm;

        public string Title
        {
            get
            {
                // The comparison is exact and case-sensitive. For "ATM_CT" a fixed heading
                // replaces the record's title, so a WithdrawalCharge of 0 gives "Cash at the till
                // (free to use)".
                if(Location.Type == "ATM_CT")
                {
                    return
                        "Cash at the till " +
                        (Location.WithdrawalCharge > 0
                            ? "(pay to use)"
                            : "(free to use)");
                }

                return Location.Title;
            }
        }

        public string Premises
        {
            get
            {
                if (Location.Type == "ATM_CT")
                {
                    // Till locations show the record's title here, because Title now holds the
                    // fixed heading.
                    return Location.Title;
                }

                return Location.Premises;
            }
        }

        /// <summary>
        /// The withdrawal charge is shown for every capability except DepositCapable, including
        /// Unknown.
        /// </summary>
        public bool DisplayWithdrawalCharge => Location.DepositCapability != AtmDepositCapability.DepositCapable;

        /// <summary>
        /// The charge is divided by 100 and printed with two decimals, so a stored 150 gives
        /// "Surcharge of £1.50 ...". Zero or any negative value takes the free branch.
        /// </summary>
        public string ChargeText =>
            Location.WithdrawalCharge > 0
            ? string.Format("Surcharge of £{0:0.00} for LINK Sterling Cash Withdrawals.", Location.WithdrawalCharge / 100d)
            : "Free to use for LINK Sterling Cash Withdrawals.";

        public string OtherText =>
            LinkConstants.OtherChargesText;

        public string DepositChargeText
        {
            get
            {
                // Returns an empty string rather than null when capability is Unknown, which
                // matches DisplayDepositCharge being false in the same case.
                if (Location.DepositCapability == AtmDepositCapability.Unknown)
                {
                    return "";
                }

                return
                    Location.DepositCharge > 0
                    ? string.Format("Deposit charge: £{0:0.00}.", Location.DepositCharge / 100d)
                    : "Deposit charge: Free to use.";
            }
        }

        /// <summary>
        /// Only the types "ATM" and "ATM_CT" get a charge colour, and both pick the same pair, so
        /// for them the result depends only on whether WithdrawalCharge is above zero. Any other
        /// Type falls through to the fixed fallback colour.
        /// </summary>
        public Color ChargeColor
        {
            get
            {
                if(Location is Atm atm)
                {
                    if(atm.Type.Equals("ATM") && atm.WithdrawalCharge > 0)
                    {
                        return Color.FromHex(HexColourConstants.PayToUseAtm);
                    }

                    if(atm.Type.Equals("ATM"))
                    {
                        return Color.FromHex(HexColourConstants.FreeToUseAtm);
                    }

                    if(atm.Type.Equals("ATM_CT") && atm.WithdrawalCharge > 0)
                    {
                        return Color.FromHex(HexColourConstants.PayToUseAtm);
                    }

                    if(atm.Type.Equals("ATM_CT"))
                    {
                        return Color.FromHex(HexColourConstants.FreeToUseAtm);
                    }
                }

                return Color.FromHex("000000ff");
            }
        }

        /// <summary>
        /// Mirrors ChargeColor but keys on DepositCharge, so one machine can show a free withdrawal
        /// colour beside a paid deposit colour.
        /// </summary>
        public Color DepositChargeColor
        {
            get
            {
                if (Location is Atm atm)
                {
                    if (atm.Type.Equals("ATM") && atm.DepositCharge > 0)
                    {
                        return Color.FromHex(HexColourConstants.PayToUseAtm);
                    }

                    if (atm.Type.Equals("ATM"))
                    {
                        return Color.FromHex(HexColourConstants.FreeToUseAtm);
                    }

                    if (atm.Type.Equals("ATM_CT") && atm.DepositCharge > 0)
                    {
                        return Color.FromHex(HexColourConstants.PayToUseAtm);
                    }

                    if (atm.Type.Equals("ATM_CT"))
                    {
                        return Color.FromHex(HexColourConstants.FreeToUseAtm);
                    }
                }

                return Color.FromHex("000000ff");
            }
        }

        public string FullAddress
        {
            get
            {
                // Till locations start the address with the premises line. Other types leave it
                // out, because for them the Premises property already returns that value.
                if(Location.Type == "ATM_CT")
                {
                    string[] addressLines =
                        new[]
                        {
                            Location.Premises,
                            Location.Street,
                            Location.Address,
                            Location.Town,
                            Location.County,
                            Location.PostCode,
                        };

                    // Null or whitespace-only parts are dropped and the rest are trimmed before
                    // joining with newlines. A missing County therefore leaves no blank line, and
                    // all-blank parts give an empty string.
                    return string.Join(
                        "\n",
                        addressLines
                            .Where(s => !string.IsNullOrWhiteSpace(s))
                            .Select(s => s.Trim()));
                }

                string[] addressLinesDefault =
                    new[]
                    {
                        Location.Street,
                        Location.Address,
                        Location.Town,
                        Location.County,
                        Location.PostCode,
                    };

                return string.Join(
                    "\n",
                    addressLinesDefault
                        .Where(s => !string.IsNullOrWhiteSpace(s))
                        .Select(s => s.Trim()));
            }
        }

        public string CashbackAtTillService
        {
            get
            {
                // Uses the same charge test as Title, so the two never disagree on pay versus
                // free.
                return LinkConstants.CashAtTheTill + " " + (Location.WithdrawalCharge > 0 ? "pay" : "free") + " to use service";
            }
        }

        /// <summary>
        /// This flag and IsDepositCapableBothDenomination split on denomination, so at most one is
        /// true, and both are false when capability is Unknown.
        /// </summary>
        public bool IsDepositCapable => Location.DepositCapability != AtmDepositCapability.Unknown 
                                        && Location.DepositDenomination != AtmDepositDenomination.NotesAndCoins;

        public bool IsDepositCapableBothDenomination => Location.DepositCapability != AtmDepositCapability.Unknown 
                                                        && Location.DepositDenomination == AtmDepositDenomination.NotesAndCoins;

        public bool DisplayDepositCharge => Location.DepositCapability != AtmDepositCapability.Unknown;

        /// <summary>
        /// An icon is returned only for single-denomination deposits. NotesAndCoins and any other
        /// value return null.
        /// </summary>
        public string DepositCapabilitiesIcon
        {
            get
            {
                switch (Location.DepositDenomination)
                { 
                    case AtmDepositDenomination.NotesOnly:
                        return "notes_filter.png";
                    case AtmDepositDenomination.CoinsOnly:
                        return "coins_filter.png";
                    case AtmDepositDenomination.NotesAndCoins:
                        return null;
                    default:
                        return null;
                }
            }
        }

        public string DepositCapabilitiesText
        {
            get
            {
                // Unlike the icon, NotesAndCoins has text here; only unlisted values give null.
                switch (Location.DepositDenomination)
                {
                    case AtmDepositDenomination.NotesOnly:
                        return "Deposit capable (notes only)";
                    case AtmDepositDenomination.CoinsOnly:
                        return "Deposit capable (coins only)";
                    case AtmDepositDenomination.NotesAndCoins:
                        return "Deposit capable (notes and coins)";
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The cash-at-the-till constant is lowercased before it goes into the WhatIsText template,
        /// while CashText returns it unchanged.
        /// </summary>
        public string WhatIsText => string.Format(LinkConstants.WhatIsText, LinkConstants.CashAtTheTill.ToLower());
        public string CashText => LinkConstants.CashAtTheTill;
    }
}
