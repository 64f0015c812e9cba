/*
 * Holds one post office's opening hours for a single weekday as bindable properties, where each
 * setter raises a change notification only when the new value differs. IsOpenAtDateTime checks a
 * moment against the span from AmFrom to PmTo, treating the time between AmTo and PmFrom as
 * closed.
 */
using System;
using Xamarin.Forms;

namespace LannoVan.Api.Entities
{
    public class PostOfficeOpeningHours : BindableObject
    {
        private string postOfficeId;
        private DayOfWeek dayIndex;
        private TimeSpan amFrom;
        private TimeSpan? amTo;
        private TimeSpan? pmFrom;
        private TimeSpan pmTo;

        public string PostOfficeId
        {
            get => postOfficeId;
            set
            {
                if (value != postOfficeId)
                {
                    postOfficeId = value;
                    OnPropertyChanged();
                }   
            }
        }
        public DayOfWeek DayIndex
        {
            get => dayIndex;
            set
            {
                if (value != dayIndex)
                {
                    dayIndex = value;
                    OnPropertyChanged();
                }
            }
        }
        public TimeSpan AmFrom
        {
            get => amFrom;
            set
            {
                if (value != amFrom)
                {
                    amFrom = value;
                    OnPropertyChanged();
                }
            }
        }
        public TimeSpan? AmTo
        {
            get => amTo;
            set
            {
                if (value != amTo)
                {
                    amTo = value;
                    OnPropertyChanged();
                }
            }
        }
        public TimeSpan? PmFrom
        {
            get => pmFrom;
            set
            {
                if (value != pmFrom)
                {
                    pmFrom = value;
                    OnPropertyChanged();
                }
            }
        }
        public TimeSpan PmTo
        {
            get => pmTo;
            set
            {
                if (value != pmTo)
                {
                    pmTo = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Example: a Monday with hours 9:00–12:30 and 14:00–17:30. At 13:00 it passes the outer
        /// check, is neither before 12:30 nor at or after 14:00, so it returns false. At 17:30 it
        /// returns true, because PmTo is inclusive.
        /// </summary>
        public bool IsOpenAtDateTime(DateTime dateTime)
        {
            // Only the weekday is compared, so any date falling on DayIndex qualifies.
            if (dateTime.DayOfWeek != DayIndex)
            {
                return false;
            }

            var time = dateTime.TimeOfDay;

            // Both outer bounds are inclusive, so AmFrom and PmTo themselves count as open.
            if (time < AmFrom || time > PmTo)
            {
                return false;
            }
            if (AmTo.HasValue && time < AmTo.Value)
            {
                return true;
            }
            if (PmFrom.HasValue && time >= PmFrom.Value)
            {
                return true;
            }
            // With no split times, the whole outer span is open. If only one split time is set,
            // the time past AmTo (or before PmFrom) falls through to false.
            if(AmTo == null && PmFrom == null)
            {
                return true;
            }
            return false;
        }
    }
}
