/*
 * Shows one banking hub record on a detail screen: its address as text, plus an open or closed
 * status and matching colour derived once, at construction, from the hub's weekly opening hours
 * and the current UK local time. SetOpeningHoursProperties walks forward from today to the first
 * day whose hours are still ahead, and FormatOpeningHours with FormatTimeRange turns that day's
 * entry into text. The status properties raise change notifications when set. The status is never
 * recalculated, so it reflects the moment the view model was built.
 */
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Constants;
using LannoVan.Core.Database;
using LannoVan.Core.Maps;
using LannoVan.Core.Utilities;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.Core.ViewModels.Details
{
    public class BankingHubsDetailViewModel : LocationDetailViewModel
    {
        private string buttonText;
        private string openingHoursText;
        private bool openingHoursCurrentlyOpen;

        public BankingHubsDetailViewModel(BankingHubs location,
                                Position userLastPosition,
                                float userHeading,
                                AtmSettingsViewModel settingsViewModel,
                                FavouritesRepository favouritesRepository,
                                ILocationImageResolver locationImageResolver)
            : base(location, userLastPosition, userHeading, settingsViewModel, favouritesRepository, locationImageResolver)
        {
            // Runs after the base constructor has set Location, which the status calculation
            // reads.
            SetOpeningHoursProperties();
            ButtonText = LinkConstants.BankingHubsButtonText;
        }

        public override string LocationImage => Resource.GetName("banking_hubs_icon.png");
        public BankingHubs Location => base.Location as BankingHubs;

        public string FullAddress
        {
            get
            {
                string[] addressLinesDefault =
                    new[]
                    {
                        Location.Address1,
                        Location.Address2,
                        Location.Address3,
                        Location.Address4,
                        Location.Address5,
                        Location.PostCode
                    };

                return string.Join(
                    "\n",
                    addressLinesDefault
                        .Where(s => !string.IsNullOrWhiteSpace(s))
                        .Select(s => s.Trim()));
            }
        }

        public string OpeningHoursText
        {
            get { return openingHoursText; }
            set
            {
                openingHoursText = value;
                OnPropertyChanged($"{nameof(OpeningHoursText)}");
            }
        }

        public string ButtonText
        {
            get { return buttonText; }
            set
            {
                buttonText = value;
                OnPropertyChanged($"{nameof(ButtonText)}");
            }
        }

        public bool OpeningHoursCurrentlyOpen
        {
            get { return openingHoursCurrentlyOpen; }
            set
            {
                openingHoursCurrentlyOpen = value;
                OnPropertyChanged($"{nameof(OpeningHoursCurrentlyOpen)}");
                // OpeningHoursTextColor has no setter and is derived from this flag, so its change
                // is announced here too.
                OnPropertyChanged($"{nameof(OpeningHoursTextColor)}");
            }
        }

        public Color OpeningHoursTextColor => OpeningHoursCurrentlyOpen ? Color.FromHex("#2cbe52") : Color.FromHex("#ff0000");

        private void SetOpeningHoursProperties()
        {
            // Opening times are compared against London local time, looked up by IANA zone id,
            // whatever the device's own zone.
            TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
            DateTime ukTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, tzi);
            DayOfWeek dayOfWeek = ukTime.DayOfWeek;
            // Keyed by DayIndex, so each day may appear only once; ToDictionary throws on a
            // duplicate key.
            var openingHours = Location.OpeningHours.ToDictionary(o => o.DayIndex);
            // Checks today and up to six following days. If none has hours still to come, neither
            // status property is set, and they keep null and false.
            for (int i = 0; i < 7; i++)
            {
                if (openingHours.TryGetValue(dayOfWeek, out var dayOpeningHours))
                {
                    // A zero AmTo or PmFrom is treated as "no midday break" by setting it to null.
                    // The break check below and FormatOpeningHours both rely on this.
                    if (dayOpeningHours.AmTo == new TimeSpan())
                    {
                        dayOpeningHours.AmTo = null;
                    }

                    if (dayOpeningHours.PmFrom == new TimeSpan())
                    {
                        dayOpeningHours.PmFrom = null;
                    }

                    // This branch is reached only after advancing past today, so the hub is closed
                    // now and the text names the next open day with its full hours.
                    if (dayOfWeek != ukTime.DayOfWeek)
                    {
                        OpeningHoursCurrentlyOpen = false;
                        OpeningHoursText = $"Closed.\nOpen {dayOfWeek} {FormatOpeningHours(dayOpeningHours)}";
                        break;
                    }
                    else if (ukTime.TimeOfDay < dayOpeningHours.AmFrom)
                    {
                        OpeningHoursCurrentlyOpen = false;
                        OpeningHoursText = $"Closed.\nOpen later today {FormatOpeningHours(dayOpeningHours)}";
                        break;
                    }
                    else if (ukTime.TimeOfDay < dayOpeningHours.PmTo)
                    {
                        // Worked example with hours 09:00–12:00 and 13:00–17:00. At 12:30 the
                        // break branch shows "13:00—17:00". At 14:00 the hub is open and only the
                        // afternoon range is shown. At 10:00 both ranges are shown.
                        if (dayOpeningHours.AmTo == null || dayOpeningHours.PmFrom == null)
                        {
                            OpeningHoursCurrentlyOpen = true;
                            OpeningHoursText = $"Open today {FormatOpeningHours(dayOpeningHours)}";
                            break;
                        }
                        else if (ukTime.TimeOfDay >= dayOpeningHours.AmTo && ukTime.TimeOfDay < dayOpeningHours.PmFrom)
                        {
                            OpeningHoursCurrentlyOpen = false;
                            OpeningHoursText = $"Closed.\nOpen later today {FormatOpeningHours(dayOpeningHours, true)}";
                            break;
                        }
                        else
                        {
                            OpeningHoursCurrentlyOpen = true;
                            OpeningHoursText = $"Open today {FormatOpeningHours(dayOpeningHours, ukTime.TimeOfDay >= dayOpeningHours.AmTo.Value)}";
                            break;
                        }
                    }
                    else
                    {
                        // Today's closing time has passed, so move to the next day. Adding one and
                        // taking modulo 7 wraps Saturday (6) to Sunday (0).
                        dayOfWeek = (DayOfWeek)(((int)(dayOfWeek + 1)) % 7);
                    }
                }
                else
                {
                    dayOfWeek = (DayOfWeek)(((int)(dayOfWeek + 1)) % 7);
                }
            }
        }

        private string FormatOpeningHours(BankingHubsOpeningHours openingHours, bool inSecondHalf = false)
        {
            // Without both break boundaries, the day is one continuous range from AmFrom to PmTo.
            if (!openingHours.AmTo.HasValue || !openingHours.PmFrom.HasValue)
            {
                return $"{FormatTimeRange(openingHours.AmFrom, openingHours.PmTo)}";
            }
            else
            {
                var secondHalf = FormatTimeRange(openingHours.PmFrom, openingHours.PmTo);
                if (inSecondHalf)
                {
                    return secondHalf;
                }

                return $"{FormatTimeRange(openingHours.AmFrom, openingHours.AmTo)}, {secondHalf}";
            }
        }

        /// <summary>
        /// Both bounds must have values, because .Value throws on null. The format hh':'mm gives
        /// zero-padded hours and minutes, joined by an em dash.
        /// </summary>
        internal static string FormatTimeRange(TimeSpan? start, TimeSpan? end) => $"{start.Value:hh':'mm}—{end.Value:hh':'mm}";
    }
}
