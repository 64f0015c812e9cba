/*
 * Detail view model for a post office. It adds a multi-line address and an opening-hours status,
 * which is computed once in the constructor against the current UK local time. The status walks
 * forward from today through the location's weekly hours to find the current or next open period,
 * then sets a text and an open flag; the flag also drives a green or red text colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Controls;
using LannoVan.Core.Database;
using LannoVan.Core.Maps;
using LannoVan.Core.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.Core.ViewModels.Details
{
    public class PostOfficeDetailViewModel : LocationDetailViewModel
    {
        private string openingHoursText;
        private bool openingHoursCurrentlyOpen;

        public PostOfficeDetailViewModel(PostOffice location, Position userLastPosition, float userHeading,
            AtmSettingsViewModel settingsViewModel, FavouritesRepository favouritesRepository,
            ILocationImageResolver locationImageResolver)
            : base(location, userLastPosition, userHeading, settingsViewModel, favouritesRepository, locationImageResolver)
        {
            SetOpeningHoursProperties();
        }

        public override string LocationImage => Resource.GetName("post_office_logo.png");

        /// <summary>
        /// Hides the base property with a typed view; the constructor accepts only a PostOffice, so
        /// the cast matches.
        /// </summary>
        public new PostOffice Location => base.Location as PostOffice;

        /// <summary>
        /// Keeps only non-blank parts, trims them and joins them with newlines. For example,
        /// Address1 " 1 High St" and PostCode "X1" give "1 High St\nX1".
        /// </summary>
        public string FullAddress => string.Join("\n", new[]{
                    Location.Address1, Location.Address2, Location.Address3,
                    Location.Address4, Location.Address5, Location.PostCode }
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .Select(s => s.Trim()));

        public string OpeningHoursText { get { return openingHoursText; } set { openingHoursText = value; OnPropertyChanged(nameof(OpeningHoursText)); } }

        /// <summary>
        /// The colour is derived from this flag, so its setter also raises OpeningHoursTextColor.
        /// </summary>
        public bool OpeningHoursCurrentlyOpen { get { return openingHoursCurrentlyOpen; } set { openingHoursCurrentlyOpen = value; OnPropertyChanged(nameof(OpeningHoursCurrentlyOpen)); OnPropertyChanged(nameof(OpeningHoursTextColor)); } }

        public Color OpeningHoursTextColor => OpeningHoursCurrentlyOpen ? Color.FromHex("#2cbe52") : Color.FromHex("#ff0000");

        private void SetOpeningHoursProperties()
        {
            // Times are compared in UK local time, including daylight saving, whatever the
            // device's own zone is.
            TimeZoneInfo londonTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
            DateTime currentLondonDateTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, londonTimeZoneInfo);
            DayOfWeek currentDayOfWeek = currentLondonDateTime.DayOfWeek;

            // The hours are keyed by day; ToDictionary throws if two entries share a DayIndex.
            Dictionary<DayOfWeek, PostOfficeOpeningHours> openingHoursDictionary = Location.OpeningHours.ToDictionary(o => o.DayIndex);

            // The loop checks up to seven days starting today and stops at the first day that has
            // hours and is not already past closing. If none matches, the text stays null and the
            // flag false.
            for (int i = 0; i < 7; i++)
            {
                PostOfficeOpeningHours openingHours;

                if (openingHoursDictionary.TryGetValue(currentDayOfWeek, out openingHours))
                {
                    // A zero AmTo or PmFrom is treated as "no lunch break", which the checks below
                    // test with HasValue.
                    if (openingHours.AmTo == TimeSpan.Zero) openingHours.AmTo = null;
                    if (openingHours.PmFrom == TimeSpan.Zero) openingHours.PmFrom = null;

                    // Once the loop has moved past today, that day is the next opening, and its
                    // name and hours are shown.
                    if (currentDayOfWeek != currentLondonDateTime.DayOfWeek)
                    {
                        OpeningHoursCurrentlyOpen = false;
                        OpeningHoursText = $"Closed. Open {currentDayOfWeek} {FormatOpeningHours(openingHours)}";
                        return;
                    }

                    // Before today's opening time the office is closed but opens later today. A
                    // null AmFrom makes this comparison false.
                    if (currentLondonDateTime.TimeOfDay < openingHours.AmFrom)
                    {
                        OpeningHoursCurrentlyOpen = false;
                        OpeningHoursText = $"Closed. Open later today {FormatOpeningHours(openingHours)}";
                        return;
                    }

                    // The office is still before closing, so it is either open or on a break. A
                    // null PmTo makes this comparison false, and the loop moves on to the next
                    // day.
                    if (currentLondonDateTime.TimeOfDay < openingHours.PmTo)
                    {
                        // Without a break, the office is open for the whole period.
                        if (!openingHours.AmTo.HasValue || !openingHours.PmFrom.HasValue)
                        {
                            OpeningHoursCurrentlyOpen = true;
                            OpeningHoursText = $"Open today {FormatOpeningHours(openingHours)}";
                            return;
                        }

                        // During the lunch break only the afternoon range is shown, for example
                        // "13:30—17:30".
                        if (currentLondonDateTime.TimeOfDay >= openingHours.AmTo
                            && currentLondonDateTime.TimeOfDay < openingHours.PmFrom)
                        {
                            OpeningHoursCurrentlyOpen = false;
                            OpeningHoursText = $"Closed. Open later today {FormatOpeningHours(openingHours, true)}";
                            return;
                        }

                        // Outside the break, a time at or after AmTo must be in the afternoon, so
                        // only the afternoon range is shown.
                        bool inSecondHalf = currentLondonDateTime.TimeOfDay >= openingHours.AmTo;

                        OpeningHoursCurrentlyOpen = true;
                        OpeningHoursText = $"Open today {FormatOpeningHours(openingHours, inSecondHalf)}";
                        return;
                    }
                }

                // Advances to the next day and wraps Saturday (6) round to Sunday (0).
                currentDayOfWeek = (DayOfWeek)(((int)currentDayOfWeek + 1) % 7);
            }
        }

        private string FormatOpeningHours(PostOfficeOpeningHours openingHours, bool inSecondHalf = false)
        {
            // With no break, one range runs from AmFrom to PmTo.
            if (!openingHours.AmTo.HasValue || !openingHours.PmFrom.HasValue)
            {
                return $"{FormatTimeSpanRange(openingHours.AmFrom, openingHours.PmTo)}";
            }

            string secondHalfFormat = FormatTimeSpanRange(openingHours.PmFrom, openingHours.PmTo);

            if (inSecondHalf)
            {
                return secondHalfFormat;
            }

            // With a break and the morning still ahead, both ranges are shown, for example
            // "09:00—12:30, 13:30—17:30".
            return $"{FormatTimeSpanRange(openingHours.AmFrom, openingHours.AmTo)}, {secondHalfFormat}";
        }

        /// <summary>
        /// Both times must be set, because .Value throws InvalidOperationException on null. The
        /// "hh" format gives two-digit hours, so 9 hours shows as "09:00".
        /// </summary>
        internal static string FormatTimeSpanRange(TimeSpan? start, TimeSpan? end) => $"{start.Value.ToString(@"hh\:mm")}—{end.Value.ToString(@"hh\:mm")}";
    }
}
