using Xamarin.Forms;
using System;

namespace LannoVan.Core.Api.Entities
{
    /// <summary>
    /// Captures branch opening hours
    /// only handles mon - sat
    /// This as at 2018/02 is subject to change
    /// </summary>
    public class BaseOpeningHours : BindableObject
    {
        /// <summary>
        /// One record covers a single day: AmFrom to PmTo, with an optional closed gap from AmTo to
        /// PmFrom.
        /// </summary>
        private DayOfWeek dayIndex;
        private TimeSpan amFrom;
        private TimeSpan? amTo;
        private TimeSpan? pmFrom;
        private TimeSpan pmTo;

        /// <summary>
        /// Day the opening hours apply to
        /// Although schema allows different paterns the testing conducted on API says this
        /// is always this or open 24 x 7.
        /// </summary>
        public DayOfWeek DayIndex
        {
            get { return dayIndex; }
            set
            {
                if (value != dayIndex)
                {
                    dayIndex = value;
                    OnPropertyChanged("DayIndex");
                }
            }
        }

        public TimeSpan AmFrom
        {
            get { return amFrom; }
            set
            {
                if (value != amFrom)
                {
                    amFrom = value;
                    OnPropertyChanged("AmFrom");
                }
            }
        }

        public TimeSpan? AmTo
        {
            get { return amTo; }
            set
            {
                if (value != amTo)
                {
                    amTo = value;
                    OnPropertyChanged("AmTo");
                }
            }
        }

        public TimeSpan? PmFrom
        {
            get { return pmFrom; }
            set
            {
                if (value != pmFrom)
                {
                    pmFrom = value;
                    OnPropertyChanged("PmFrom");
                }
            }
        }

        public TimeSpan PmTo
        {
            get { return pmTo; }
            set
            {
                if (value != pmTo)
                {
                    pmTo = value;
                    OnPropertyChanged("PmTo");
                }
            }
        }

        /// <summary>
        /// Example: Monday 09:00 to 17:30, closed 12:30 to 13:30. At 13:00 the time is past AmTo
        /// and before PmFrom, so false; at 13:30 it is true.
        /// </summary>
        public bool IsOpenAtDateTime(DateTime dateTime)
        {
            // not today, so definitely not yet
            if (dateTime.DayOfWeek != DayIndex)
            {
                return false;
            }

            // today, but not yet or already closed
            var currentTime = dateTime.TimeOfDay;
            // Both ends are inclusive: exactly PmTo still counts as open. A span that runs past
            // midnight is not handled, since PmTo would be below AmFrom.
            if (currentTime < AmFrom || currentTime > PmTo)
            {
                return false;
            }

            // today and first opening
            if (AmTo != null && currentTime < AmTo)
            {
                return true;
            }

            // today and second opening
            if (PmFrom != null && currentTime >= PmFrom)
            {
                return true;
            }

            // we're open if the location has only one business segment in the day.
            return AmTo == null && PmFrom == null;
        }
    }
}
