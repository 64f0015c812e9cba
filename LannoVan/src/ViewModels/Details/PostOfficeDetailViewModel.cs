/*
 * Presents one Post Office on the detail screen and works out, once at construction, whether it is
 * open now and when it next opens. SetOpeningHoursProperties takes the current Europe/London time,
 * indexes the opening hours by weekday, and walks forward from today for up to seven days until it
 * finds a day it can describe. FormatOpeningHours renders that day as one or two time ranges. The
 * results land in two notifying properties, and setting the open flag also refreshes the colour
 * that depends on it.
 */
using System;
using System.Linq;
using LannoVan.Api.Entities;
using LannoVan.Database;
using LannoVan.Maps;
using LannoVan.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.ViewModels.Details
{
    public class PostOfficeDetailViewModel : LocationDetailViewModel
    {
        private string openingHoursText;
        private bool openingHoursCurrentlyOpen;

        public PostOfficeDetailViewModel(PostOffice location, Position userLastPosition, float userHeading, AtmSettingsViewModel settingsViewModel, FavouritesRepository favouritesRepository, ILocationImageResolver locationImageResolver)
            : base(location, userLastPosition, userHeading, settingsViewModel, favouritesRepository, locationImageResolver)
        {
            // Runs only here, so the status stays as computed at construction while this view
            // model lives.
            SetOpeningHoursProperties();
        }

        public override string LocationImage => Resource.GetName("post_office_logo.png");

        public new PostOffice Location => base.Location as PostOffice;

        public string FullAddress
        {
            get
            {
                return string.Join("\n", new[] { Location.Address1, Location.Address2, Location.Address3, Location.Address4, Location.Address5, Location.PostCode }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
            }
        }

        public string OpeningHoursText
        {
            get
            {
                return openingHoursText;
            }

            set
            {
                openingHoursText = value;
                OnPropertyChanged(nameof(OpeningHoursText));
            }
        }

        public bool OpeningHoursCurrentlyOpen
        {
            get
            {
                return openingHoursCurrentlyOpen;
            }

            set
            {
                openingHoursCurrentlyOpen = value;
                OnPropertyChanged(nameof(OpeningHoursCurrentlyOpen));
                // OpeningHoursTextColor is derived from this flag, so its binding must be told as
                // well.
                OnPropertyChanged(nameof(OpeningHoursTextColor));
            }
        }

        public Color OpeningHoursTextColor => OpeningHoursCurrentlyOpen ? Color.FromHex("#2cbe52") : Color.FromHex("#ff0000");

        private void SetOpeningHoursProperties()
        {
            // Converting to Europe/London time makes the comparisons below use that clock whatever
            // the device's own zone is.
            var serverNow = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Europe/London"));
            var now = serverNow.DayOfWeek;

            // ToDictionary throws if two entries share a DayIndex. A weekday with no entry is
            // skipped as closed.
            var days = Location.OpeningHours.ToDictionary(o => o.DayIndex);

            for (var i = 0; i < 7; i++)
            {
                if (days.TryGetValue(now, out var todaysOpeningHours))
                {
                    // A zero lunch bound means there is no break. Nulling both bounds lets the
                    // checks below and FormatOpeningHours treat the day as one continuous range.
                    // This edits the Location's own entry in place.
                    if (todaysOpeningHours.AmTo == default(TimeSpan))
                        todaysOpeningHours.AmTo = null;
                    if (todaysOpeningHours.PmFrom == default(TimeSpan))
                        todaysOpeningHours.PmFrom = null;

                    // This is reached only after today has been passed over, so the day is named
                    // and its full hours are shown, for example "Closed. Open Monday 09:00—17:30".
                    if (now != serverNow.DayOfWeek)
                    {
                        OpeningHoursCurrentlyOpen = false;
                        OpeningHoursText = $"Closed. Open {now} {FormatOpeningHours(todaysOpeningHours)}";
                    }
                    else if (serverNow.TimeOfDay < todaysOpeningHours.AmFrom)
                    {
                        OpeningHoursCurrentlyOpen = false;
                        OpeningHoursText = $"Closed. Open later today {FormatOpeningHours(todaysOpeningHours)}";
                    }
                    else if (serverNow.TimeOfDay < todaysOpeningHours.PmTo)
                    {
                        // The time is between AmFrom and PmTo and there is no break, so the office
                        // is open all day.
                        if (todaysOpeningHours.AmTo == null && todaysOpeningHours.PmFrom == null)
                        {
                            OpeningHoursCurrentlyOpen = true;
                            OpeningHoursText = $"Open today {FormatOpeningHours(todaysOpeningHours)}";
                            return;
                        }
                        // Comparisons with a null lifted TimeSpan are false, so only a day with
                        // both break bounds set can fall into the gap. For example, with AmTo
                        // 12:30 and PmFrom 13:30, a time of 13:00 is closed and only the afternoon
                        // range is shown.
                        if (serverNow.TimeOfDay >=  todaysOpeningHours.AmTo && serverNow.TimeOfDay < todaysOpeningHours.PmFrom)
                        {
                            OpeningHoursCurrentlyOpen = false;
                            OpeningHoursText = $"Closed. Open later today {FormatOpeningHours(todaysOpeningHours, true)}";
                        }
                        else
                        {
                            OpeningHoursCurrentlyOpen = true;
                            // After the break only the afternoon range is shown, and before it
                            // both ranges are shown.
                            OpeningHoursText = $"Open today {FormatOpeningHours(todaysOpeningHours, serverNow.TimeOfDay >= todaysOpeningHours.AmTo)}";
                        }
                    }
                    else
                    {
                        // The time is past PmTo, so today is over and the search moves on to
                        // tomorrow.
                        now++;
                        // DayOfWeek runs from Sunday = 0 to Saturday = 6, so the modulo wraps
                        // Saturday + 1 back to Sunday.
                        now = (DayOfWeek)((int)now % 7);
                        continue;
                    }

                    // Every case that sets the text ends the search here.
                    return;
                }

                // Days without an entry advance the same way. If none of the seven days checked
                // sets anything, the text stays null and the flag stays false.
                now++;
                now = (DayOfWeek)((int)now % 7);
            }
        }

        private string FormatOpeningHours(PostOfficeOpeningHours openingHours, bool inSecondHalf = false)
        {
            // Value throws on a null bound, so callers pass only bounds that are set. Times print
            // as hh:mm joined by an em dash.
            string FormatPair(TimeSpan? start, TimeSpan? end) => $"{start.Value.ToString(@"hh':'mm")}{'—'}{end.Value.ToString(@"hh':'mm")}";

            // With no break there is one range from opening to closing, for example "09:00—17:30".
            if (openingHours.AmTo == null && openingHours.PmFrom == null)
                return FormatPair(openingHours.AmFrom, openingHours.PmTo);

            var secondHalf = FormatPair(openingHours.PmFrom, openingHours.PmTo);

            if (inSecondHalf)
                return secondHalf;

            // Both halves are shown, for example "09:00—12:30, 13:30—17:30".
            return FormatPair(openingHours.AmFrom, openingHours.AmTo) + $", {secondHalf}";
        }
    }
}
