/*
 * Builds the detail-screen state for a cashback point: a fixed title, premises label and button
 * text set in the constructor, an address assembled on read, and an open or closed status computed
 * once from the weekly hours and the current London time. The status search and formatting follow
 * the same day-by-day walk as the banking hub view model. Here, though, the closed messages put
 * the next opening on the same line after "Closed. " rather than on a new line. Every settable
 * property raises a change notification, and setting OpeningHoursCurrentlyOpen also notifies its
 * derived colour.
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
    public class JalmelioCashbackPointDetailViewModel : LocationDetailViewModel
    {
        private string buttonText;
        private string titleText;
        private string premisesText;
        private string openingHoursText;
        private bool openingHoursCurrentlyOpen;

        public JalmelioCashbackPointDetailViewModel(JalmelioCashbackPoint location,
                                Position userLastPosition,
                                float userHeading,
                                AtmSettingsViewModel settingsViewModel,
                                FavouritesRepository favouritesRepository,
                                ILocationImageResolver locationImageResolver)
            : base(location, userLastPosition, userHeading, settingsViewModel, favouritesRepository, locationImageResolver)
        {
            // The status is computed first, after the base constructor has assigned Location. The
            // three text properties that follow are fixed and do not read the record.
            SetOpeningHoursProperties();
            ButtonText = string.Format(LinkConstants.WhatIsText, LinkConstants.CashbackPoints);
            // The title always says free to use; no charge field is read.
            TitleText = LinkConstants.CashbackPoint + " (free to use)";
            PremisesText = "Jalmelio";
        }

        public override string LocationImage => Resource.GetName("jalmelio_cashback_point_icon.png");

        public JalmelioCashbackPoint Location => base.Location as JalmelioCashbackPoint;

        public string FullAddress
        {
            get
            {
                // Unlike the banking hub address, the location name leads the block. Blank or
                // whitespace-only parts are skipped and the rest are trimmed.
                string[] addressLinesDefault =
                    new[]
                    {
                        Location.LocationName,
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

        public string TitleText
        {
            get { return titleText; }
            set
            {
                titleText = value;
                OnPropertyChanged($"{nameof(TitleText)}");
            }
        }

        public string PremisesText
        {
            get { return premisesText; }
            set
            {
                premisesText = value;
                OnPropertyChanged($"{nameof(PremisesText)}");
            }
        }

        public bool OpeningHoursCurrentlyOpen
        {
            get { return openingHoursCurrentlyOpen; }
            set
            {
                openingHoursCurrentlyOpen = value;
                OnPropertyChanged($"{nameof(OpeningHoursCurrentlyOpen)}");
                OnPropertyChanged($"{nameof(OpeningHoursTextColor)}");
            }
        }

        /// <summary>
        /// Derived from OpeningHoursCurrentlyOpen, with one colour per state. It has no backing
        /// field, so only that setter's notification refreshes it.
        /// </summary>
        public Color OpeningHoursTextColor => OpeningHoursCurrentlyOpen ? Color.FromHex("#2cbe52") : Color.FromHex("#ff0000");

        private void SetOpeningHoursProperties()
        {
            // London time is used so that the day and clock checks do not depend on the device's
            // own time zone.
            TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
            DateTime ukTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, tzi);
            DayOfWeek dayOfWeek = ukTime.DayOfWeek;
            // Each DayIndex must be unique, or ToDictionary throws. Days without an entry are
            // treated as closed by the else branch below.
            var openingHours = Location.OpeningHours.ToDictionary(o => o.DayIndex);
            // At most seven days are tried, today first. If today's hours are over and no other
            // day is listed, the text stays null and the flag stays false.
            for (int i = 0; i < 7; i++)
            {
                if (openingHours.TryGetValue(dayOfWeek, out var dayOpeningHours))
                {
                    // Zero break boundaries mean there is no midday break. Nulling them steers
                    // both the break test and FormatOpeningHours to a single range.
                    if (dayOpeningHours.AmTo == new TimeSpan())
                    {
                        dayOpeningHours.AmTo = null;
                    }

                    if (dayOpeningHours.PmFrom == new TimeSpan())
                    {
                        dayOpeningHours.PmFrom = null;
                    }

                    // A different day means today was skipped. For example, on a Sunday with hours
                    // listed only for Monday, the text becomes "Closed. Open Monday" followed by
                    // Monday's hours.
                    if (dayOfWeek != ukTime.DayOfWeek)
                    {
                        OpeningHoursCurrentlyOpen = false;
                        OpeningHoursText = $"Closed. Open {dayOfWeek} {FormatOpeningHours(dayOpeningHours)}";
                        break;
                    }
                    else if (ukTime.TimeOfDay < dayOpeningHours.AmFrom)
                    {
                        OpeningHoursCurrentlyOpen = false;
                        OpeningHoursText = $"Closed. Open later today {FormatOpeningHours(dayOpeningHours)}";
                        break;
                    }
                    else if (ukTime.TimeOfDay < dayOpeningHours.PmTo)
                    {
                        if (dayOpeningHours.AmTo == null || dayOpeningHours.PmFrom == null)
                        {
                            OpeningHoursCurrentlyOpen = true;
                            OpeningHoursText = $"Open today {FormatOpeningHours(dayOpeningHours)}";
                            break;
                        }
                        else if (ukTime.TimeOfDay >= dayOpeningHours.AmTo && ukTime.TimeOfDay < dayOpeningHours.PmFrom)
                        {
                            // Inside the break, from AmTo inclusive to PmFrom exclusive, the point
                            // is closed and only the afternoon range is shown.
                            OpeningHoursCurrentlyOpen = false;
                            OpeningHoursText = $"Closed. Open later today {FormatOpeningHours(dayOpeningHours, true)}";
                            break;
                        }
                        else
                        {
                            OpeningHoursCurrentlyOpen = true;
                            // Being past AmTo here also means being at or after PmFrom, so only
                            // the afternoon range is shown. Before AmTo, both ranges are listed.
                            OpeningHoursText = $"Open today {FormatOpeningHours(dayOpeningHours, ukTime.TimeOfDay >= dayOpeningHours.AmTo.Value)}";
                            break;
                        }
                    }
                    else
                    {
                        // Today's closing time has already passed, so wrap to the next day; the
                        // modulo turns Saturday plus one into Sunday.
                        dayOfWeek = (DayOfWeek)(((int)(dayOfWeek + 1)) % 7);
                    }
                }
                else
                {
                    dayOfWeek = (DayOfWeek)(((int)(dayOfWeek + 1)) % 7);
                }
            }
        }

        private string FormatOpeningHours(JalmelioCashbackPointOpeningHours openingHours, bool inSecondHalf = false)
        {
            if (!openingHours.AmTo.HasValue || !openingHours.PmFrom.HasValue)
            {
                // If either break boundary is missing, the day reads as one span from AmFrom to
                // PmTo, for example "09:00—17:00".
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
        /// Throws if either bound is null, because of .Value. Both bounds print as two-digit hours
        /// and minutes.
        /// </summary>
        internal static string FormatTimeRange(TimeSpan? start, TimeSpan? end) => $"{start.Value:hh':'mm}—{end.Value:hh':'mm}";
    }
}
