/*
 * Drives one row of the location list for either an ATM or a Post Office, adding the user's
 * distance and relative direction to the shared Location. The constructor subscribes to change
 * events from the location and from the settings object, so derived properties such as AddressLine
 * and DistanceFromUser are re-announced to bindings. The position and heading setters do the same
 * for the properties that depend on them. A default Position means no fix yet and a NaN heading
 * means no compass reading, and either one hides direction.
 */
using System;
using System.Linq;
using LannoVan.Api.Entities;
using LannoVan.Maps;
using Xamarin.Forms.Maps;

namespace LannoVan.ViewModels
{
    public class LocationListItemViewModel : LocationViewModelBase
    {
        private readonly AtmSettingsViewModel settingsViewModel;
        private readonly ILocationImageResolver locationImageResolver;
        private Position userLastPosition;
        /// <summary>
        /// NaN marks an unknown heading. The constructor overwrites this with its argument.
        /// </summary>
        private double userHeading = double.NaN;

        public LocationListItemViewModel(LocationBase location, Position userLastPosition, float userHeading, AtmSettingsViewModel settingsViewModel, ILocationImageResolver locationImageResolver)
        {
            this.settingsViewModel = settingsViewModel;
            this.locationImageResolver = locationImageResolver;
            this.userLastPosition = userLastPosition;
            this.userHeading = userHeading;

            // A null location is rejected before its event is hooked below.
            Location = location ?? throw new ArgumentNullException(nameof(location));

            Location.PropertyChanged += (s, e) => 
                {
                    // Forwards each nested change as a "Location.X" path so bindings on
                    // sub-properties refresh.
                    OnPropertyChanged($"{nameof(Location)}.{e.PropertyName}");

                    // AddressLine reads Premises and Street, so a change to either must
                    // re-announce it.
                    if (e.PropertyName == nameof(Atm.Premises) || e.PropertyName == nameof(Atm.Street))
                        OnPropertyChanged(nameof(AddressLine));
                };

            // Any settings change re-raises the distance properties, so switching units refreshes
            // the distance text.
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
            get
            {
                return userHeading;
            }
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
            get => userLastPosition; 
            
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
                // The type patterns cover Atm, PostOffice and null. Any other LocationBase subtype
                // reaches the throw below.
                switch (Location)
                {
                    case Atm atm:
                        if (atm.Type.Equals("ATM_CT"))
                            return $"Cash at the till {(atm.Charge > 0 ? "(Pay to Use)" : "(Free to Use)")}";
                        else
                            return atm.Title;
                    case PostOffice postOffice:
                        return "Post Office";
                    case null:
                        return "";
                }

                throw new NotImplementedException();
            }
        }

        public string AddressLine
        {
            get
            {
                switch (Location)
                {
                    case Atm atm:
                        if (atm.Type == "ATM_CT")
                        {
                            // Blank parts are left out. For example, Title "Shop", a blank
                            // Premises and Street "High St" give "Shop, High St".
                            return string.Join(", ", new[] { atm.Title, atm.Premises, atm.Street }.Where(s => !string.IsNullOrWhiteSpace(s)));
                        }
                        else
                        {
                            return string.Join(", ", new[] { atm.Premises, atm.Street }.Where(s => !string.IsNullOrWhiteSpace(s)));
                        }
                    case PostOffice postOffice:
                        // A Post Office row shows its name and first address line, or only
                        // whichever of them is not blank.
                        return string.Join(", ", new[] { postOffice.LocationName, postOffice.Address1 }.Where(s => !string.IsNullOrWhiteSpace(s)));
                    case null:
                        return "";
                }

                throw new NotImplementedException();
            }
        }

        public string ImageFilename => locationImageResolver.GetImageFilename(Location);

        public bool IsDepositCapable => Location is Atm atm && atm.DepositCapability != AtmDepositCapabilityType.None;

        /// <summary>
        /// A Position equal to the default stands for no known location.
        /// </summary>
        public bool HasDistance => userLastPosition != default(Position);

        /// <summary>
        /// Direction needs both a heading and a position.
        /// </summary>
        public bool HasDirection => !double.IsNaN(userHeading) && HasDistance;

        public string DistanceFromUser
        {
            get
            {
                if (!HasDistance)
                    return "";

                var locationPosition = new Position(Location.Latitude, Location.Longitude);

                var distance = userLastPosition.DistanceFrom(locationPosition);

                // The setting is a string compared with the enum's name, and any other value falls
                // back to kilometres.
                if (settingsViewModel.DistanceUnits == Controls.DistanceUnits.Miles.ToString())
                    return $"{distance.Miles.ToString("0.00")} miles away";
                else
                    return $"{distance.Kilometers.ToString("0.00")} kilometers away";
            }
        }

        public double ATMDirection
        {
            get
            {
                if (!HasDirection)
                    return 0;

                // Computes the initial great-circle bearing from the user to the location. Degrees
                // are converted to radians, atan2 of the standard y and x terms is taken, and the
                // result is converted back to degrees in the range -180 to 180.
                var lat1 = userLastPosition.Latitude * Math.PI / 180;
                var lat2 = Location.Latitude * Math.PI / 180;

                var lon1 = userLastPosition.Longitude * Math.PI / 180;
                var lon2 = Location.Longitude * Math.PI / 180;

                var y = Math.Sin(lon2 - lon1) * Math.Cos(lat2);
                var x = ((Math.Cos(lat1) * Math.Sin(lat2)) - (Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(lon2 - lon1)));
                var bearing = Math.Atan2(y, x) * 180 / Math.PI;

                // C#'s % keeps the sign of the dividend, so the result can be negative. For
                // example, a bearing of 10 with a heading of 350 gives -340, the same rotation as
                // 20.
                var relativeBearing = (bearing - userHeading) % 360;

                // Rounded to a tenth of a degree.
                return Math.Round(relativeBearing, 1);
            }
        }
    }
}
