/*
 * Holds a banking hub's address, name, URL name, accessibility flags and weekly opening hours as a
 * bindable location. Every setter compares the new value with the stored one and raises a change
 * notification under the property's name only when they differ, so bound views refresh only on
 * real changes. The opening-hours check is passed on to the individual BankingHubsOpeningHours
 * entries, each of which describes one day.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LannoVan.Core.Api.Entities
{
    /// <summary>
    /// Id, Type and coordinates come from LocationBase, whose Identity is built from Type and Id.
    /// </summary>
    public class BankingHubs : LocationBase
    {
        private string address1;
        private string address2;
        private string address3;
        private string address4;
        private string address5;
        private string postCode;
        private string locationName;
        /// <summary>
        /// A day with no entry counts as closed, because each entry only matches dates whose
        /// DayOfWeek equals its DayIndex.
        /// </summary>
        private IList<BankingHubsOpeningHours> openingHours;
        private string urlName;
        /// <summary>
        /// The accessibility flags are plain booleans, so false means either absent or never set.
        /// </summary>
        private bool wheelChair;
        private bool stepFree;
        private bool hearingLoop;
        private bool visualImpairment;

        public string Address1
        {
            get { return address1; }
            set
            {
                // Strings compare by value, so assigning an equal string raises no notification.
                if (address1 != value)
                {
                    address1 = value;
                    OnPropertyChanged("Address1");
                }
            }
        }

        public string Address2
        {
            get { return address2; }
            set
            {
                if (address2 != value)
                {
                    address2 = value;
                    OnPropertyChanged("Address2");
                }
            }
        }

        public string Address3
        {
            get { return address3; }
            set
            {
                if (address3 != value)
                {
                    address3 = value;
                    OnPropertyChanged("Address3");
                }
            }
        }

        public string Address4
        {
            get { return address4; }
            set
            {
                if (address4 != value)
                {
                    address4 = value;
                    OnPropertyChanged("Address4");
                }
            }
        }

        public string Address5
        {
            get { return address5; }
            set
            {
                if (address5 != value)
                {
                    address5 = value;
                    OnPropertyChanged("Address5");
                }
            }
        }

        public string PostCode
        {
            get { return postCode; }
            set
            {
                if (postCode != value)
                {
                    postCode = value;
                    OnPropertyChanged("PostCode");
                }
            }
        }

        public string LocationName
        {
            get { return locationName; }
            set
            {
                if (locationName != value)
                {
                    locationName = value;
                    OnPropertyChanged("LocationName");
                }
            }
        }

        public string UrlName
        {
            get { return urlName; }
            set
            {
                if (urlName != value)
                {
                    urlName = value;
                    OnPropertyChanged("UrlName");
                }
            }
        }

        public IList<BankingHubsOpeningHours> OpeningHours
        {
            get { return openingHours; }
            set
            {
                // This compares references, so adding to or removing from the current list in
                // place raises no OpeningHours notification; assign a new list to refresh
                // bindings.
                if (openingHours != value)
                {
                    openingHours = value;
                    OnPropertyChanged("OpeningHours");
                }
            }
        }

        public bool WheelChair
        {
            get { return wheelChair; }
            set
            {
                if (wheelChair != value)
                {
                    wheelChair = value;
                    OnPropertyChanged("WheelChair");
                }
            }
        }

        public bool StepFree
        {
            get { return stepFree; }
            set
            {
                if (stepFree != value)
                {
                    stepFree = value;
                    OnPropertyChanged("StepFree");
                }
            }
        }

        public bool HearingLoop
        {
            get { return hearingLoop; }
            set
            {
                if (hearingLoop != value)
                {
                    hearingLoop = value;
                    OnPropertyChanged("HearingLoop");
                }
            }
        }

        public bool VisualImpairment
        {
            get { return visualImpairment; }
            set
            {
                if (visualImpairment != value)
                {
                    visualImpairment = value;
                    OnPropertyChanged("VisualImpairment");
                }
            }
        }

        /// <summary>
        /// Returns false when OpeningHours is null or empty, and true as soon as any entry reports
        /// open. Example: an entry for Monday with AmFrom 09:00, AmTo 12:30, PmFrom 13:30 and PmTo
        /// 17:00 gives true at Monday 10:00 and false at 13:00 during the lunch gap. It gives true
        /// at exactly 17:00, because only times after PmTo count as closed, and false on any
        /// Tuesday.
        /// </summary>
        public bool IsOpenAtDateTime(DateTime dateTime)
            => OpeningHours?.Any(o => o.IsOpenAtDateTime(dateTime)) ?? false;
    }
}
