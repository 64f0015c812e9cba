/*
 * Wraps one location for a list row, turning its type and fields into title, address, image,
 * deposit, accessibility and distance values, plus a bearing from the user's last position
 * relative to the user's heading. Position and heading come in through the constructor and are
 * later pushed in through the UserLastPosition and UserHeading setters, each of which raises
 * notifications for the derived properties that depend on it. Changes on the wrapped location and
 * on the settings view model are relayed as notifications too, so bound views refresh without
 * re-creating the item.
 */
using System;
using System.Linq;

using Xamarin.Forms.Maps;


using LannoVan.Core.Api.Entities;
using LannoVan.Core.Constants;
using LannoVan.Core.Controls;
using LannoVan.Core.Maps;

namespace LannoVan.Core.ViewModels
{
    public class LocationListItemViewModel : LocationViewModelBase
    {
        private readonly AtmSettingsViewModel settingsViewModel;
        private readonly ILocationImageResolver locationImageResolver;

        private Position userLastPosition;
        /// <summary>
        /// NaN means no heading is known; HasDirection treats it as unavailable, so ATMDirection
        /// then returns 0.
        /// </summary>
        private double userHeading = double.NaN;

        public LocationListItemViewModel(
            LocationBase location,
            Position userLastPosition,
            float userHeading,
            AtmSettingsViewModel settingsViewModel,
            ILocationImageResolver locationImageResolver)
        {
            this.locationImageResolver = locationImageResolver;
            this.settingsViewModel = settingsViewModel;
            this.userLastPosition = userLastPosition;
            this.userHeading = userHeading;
            // A null location throws here, before the handlers below are attached.
            Location = location ?? throw new ArgumentNullException(nameof(location));

            // Each location property change is re-raised under a "Location." prefix, and a
            // Premises or Street change also refreshes AddressLine, which is built from them.
            Location.PropertyChanged += (s, e) =>
            {
                OnPropertyChanged("Location." + e.PropertyName);
                if (e.PropertyName == nameof(Atm.Premises) || e.PropertyName == nameof(Atm.Street))
                {
                    OnPropertyChanged(nameof(AddressLine));
                }
            };
            // Any settings change, whichever property it was, re-raises the distance-related
            // properties, because DistanceFromUser reads the unit setting.
            this.settingsViewModel.PropertyChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(UserLastPosition));
                OnPropertyChanged(nameof(DistanceFromUser));
                OnPropertyChanged(nameof(HasDirection));
                OnPropertyChanged(nameof(HasDistance));
            };
        }

        public double UserHeading
        {
            get { return userHeading; }
            // A new heading changes the relative bearing and can turn HasDirection on or off, so
            // those dependents are notified too.
            set
            {
                userHeading = value;
                OnPropertyChanged(nameof(UserHeading));
                OnPropertyChanged(nameof(ATMDirection));
                OnPropertyChanged(nameof(HasDistance));
                OnPropertyChanged(nameof(HasDirection));
            }
        }

        public Position UserLastPosition
        {
            get { return userLastPosition; }
            set
            {
                userLastPosition = value;
                OnPropertyChanged(nameof(UserLastPosition));
                OnPropertyChanged(nameof(DistanceFromUser));
                OnPropertyChanged(nameof(ATMDirection));
                OnPropertyChanged(nameof(HasDistance));
                OnPropertyChanged(nameof(HasDirection));
            }
        }

        public string TitleLine
        {
            get
            {
                // Cases are tried in order, so the till-cash ATM type must come before the general
                // Atm case or it would never match. A location subtype with no case throws
                // NotSupportedException.
                switch (Location)
                {
                    case Atm atm when atm.Type.Equals("ATM_CT"):
                        // A WithdrawalCharge of 0 gives "Cash at the till (free to Use)"; any
                        // positive charge gives the pay-to-use suffix.
                        return "Cash at the till " + (atm.WithdrawalCharge > 0 ? $"(pay to Use)" : "(free to Use)");

                    case Atm atm:
                        return atm.Title;

                    case PostOffice _:
                        return "Post Office";

                    case BankingHubs _:
                        return "Banking Hub";

                    case JalmelioCashbackPoint _:
                        return $"{Constants.LinkConstants.CashbackPoint} (free to use)";

                    case null:
                        return "";
                }
                throw new NotSupportedException();
            }
        }

        public string AddressLine
        {
            get
            {
                // Each case joins only its non-blank parts with ", ", so missing fields leave no
                // stray commas: Premises "Shop" with a blank Street gives just "Shop". Till-cash
                // ATMs also lead with their title.
                switch (Location)
                {
                    case Atm atm when atm.Type == "ATM_CT":
                        return string.Join(", ",
                                new[] { atm.Title, atm.Premises, atm.Street }.Where(s => !string.IsNullOrWhiteSpace(s)));

                    case Atm atm:
                        return string.Join(", ",
                            new[] { atm.Premises, atm.Street }.Where(s => !string.IsNullOrWhiteSpace(s)));

                    case PostOffice postOffice:
                        return string.Join(", ",
                            new[] {postOffice.LocationName, postOffice.Address1}
                                .Where(s => !string.IsNullOrWhiteSpace(s)));

                    case BankingHubs bankingHub:
                        return string.Join(", ",
                            new[] { bankingHub.LocationName, bankingHub.Address1 }
                                .Where(s => !string.IsNullOrWhiteSpace(s)));

                    case JalmelioCashbackPoint jalmelioCashbackPoint:
                        return string.Join(", ",
                            new[] {
                                "Jalmelio",
                                jalmelioCashbackPoint.LocationName,
                                jalmelioCashbackPoint.Address1
                            }.Where(s => !string.IsNullOrWhiteSpace(s)));

                    case null:
                        return "";
                }
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Image file name and height come from the injected resolver; the width is fixed at 24.
        /// </summary>
        public string ImageFilename => locationImageResolver.GetImageFilename(Location);

        public string LocationImageHeight => locationImageResolver.GetImageHeight(Location);

        public string LocationImageWidth => "24";

        /// <summary>
        /// True for an ATM with a known deposit capability whose denomination is anything but notes
        /// and coins together; that combined case is reported by IsDepositCapableBothDenomination.
        /// </summary>
        public bool IsDepositCapable => Location is Atm atm && atm.DepositCapability != AtmDepositCapability.Unknown
                              && atm.DepositDenomination != AtmDepositDenomination.NotesAndCoins;

        public bool IsDepositCapableBothDenomination => Location is Atm atm && atm.DepositCapability != 0
                                                   && atm.DepositDenomination == AtmDepositDenomination.NotesAndCoins;

        public string DenominationIcon
        {
            get
            {
                var atm = Location as Atm;
                // Only notes-only and coins-only have an icon; any other denomination gives null.
                switch (atm.DepositDenomination)
                {
                    case AtmDepositDenomination.NotesOnly:
                        return "notes_filter.png";
                    case AtmDepositDenomination.CoinsOnly:
                        return "coins_filter.png";
                }
                return null;
            }
        }

        public string DepositCapabilitiesText
        {
            get
            {
                var atm = Location as Atm;
                // Each of the three known denominations maps to its own text; any other value
                // gives null.
                switch (atm.DepositDenomination)
                {
                    case AtmDepositDenomination.NotesOnly:
                        return "Deposit notes only";
                    case AtmDepositDenomination.CoinsOnly:
                        return "Deposit coins only";

                    case AtmDepositDenomination.NotesAndCoins:
                        return "Deposit notes and coins";
                }
                return null;
            }
        }

        /// <summary>
        /// Position's default is latitude 0, longitude 0, so that exact point counts as no known
        /// position.
        /// </summary>
        public bool HasDistance => userLastPosition != default;

        /// <summary>
        /// A direction needs both a real heading and a known position.
        /// </summary>
        public bool HasDirection => !double.IsNaN(userHeading) && HasDistance;

        public string DistanceFromUser
        {
            get
            {
                if (!HasDistance)
                {
                    return "";
                }
                // The unit setting is compared by name with the Miles value; any other setting
                // falls back to kilometers. Both use two decimals, so 1.234 miles becomes "1.23
                // miles away".
                Position locationPosition = new Position(Location.Latitude, Location.Longitude);
                Distance distance = userLastPosition.DistanceFrom(locationPosition);
                if (settingsViewModel.DistanceUnits == DistanceUnits.Miles.ToString())
                {
                    return distance.Miles.ToString("0.00") + " miles away";
                }
                return distance.Kilometers.ToString("0.00") + " kilometers away";
            }
        }

        public double ATMDirection
        {
            get
            {
                if (!HasDirection)
                {
                    return 0;
                }

                // Degrees become radians because the Math trigonometric functions take radians.
                double lat1 = userLastPosition.Latitude * Math.PI / 180d;
                double lat2 = Location.Latitude * Math.PI / 180d;
                double long1 = userLastPosition.Longitude * Math.PI / 180d;
                double long2 = Location.Longitude * Math.PI / 180d;

                // These are the initial-bearing terms; Atan2(y, x) then gives the bearing
                // clockwise from north, from -180 to 180 degrees. A user at (0, 0) and a location
                // at (0, 1) give x = 0 and a positive y, so the bearing is 90 degrees, due east.
                double y = Math.Sin(long2 - long1) * Math.Cos(lat2);
                double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(long2 - long1);
                // Now find the bearing angle in radians between the two
                double Bearing = Math.Atan2(y, x);
                // Convert it into degrees
                double BearingDeg = Bearing * 180d / Math.PI;
                // Make it relative to the user's heading
                BearingDeg = BearingDeg - userHeading;

                // C# % keeps the sign of the dividend, so the result stays strictly between -360
                // and 360: bearing 90 with heading 30 gives 60, while -170 with heading 100 gives
                // -270. It is rounded to one decimal place.
                return Math.Round(BearingDeg % 360, 1);
            }
        }

        /// <summary>
        /// These flags are read only from post offices and banking hubs; every other location type,
        /// ATMs included, reports false.
        /// </summary>
        public bool HasStepAccess =>
            (Location as PostOffice)?.StepFree == true || (Location as BankingHubs)?.StepFree == true;

        public bool HasWheelchairAccess =>
            (Location as PostOffice)?.WheelChair == true || (Location as BankingHubs)?.WheelChair == true;

        public bool HasHearingLoop =>
            (Location as PostOffice)?.HearingLoop == true || (Location as BankingHubs)?.HearingLoop == true;

        public bool HasAudioAssistance =>
            (Location as PostOffice)?.VisualImpairment == true ||
            (Location as BankingHubs)?.VisualImpairment == true;

        public string CashText => LinkConstants.CashAtTheTill;
    }
}
