/*
 * Holds one cash machine's details as bindable properties: its address text, distances, charges,
 * deposit and accessibility features, and up to five currency codes. The coordinates, Id and Type
 * come from LocationBase, which is a Xamarin.Forms BindableObject. Each setter compares the new
 * value with its backing field, stores it, and then calls OnPropertyChanged with the property's
 * name. CashbackAtTheTill holds no state of its own and reads the inherited Type on each get, so
 * no call order is needed.
 */
namespace LannoVan.Core.Api.Entities
{
    /// <summary>
    /// A cash machine; also used for "ATM_CT" records. Each setter raises a change notification
    /// only when the value really changes, so bound views refresh once per change.
    /// </summary>
    public class Atm : LocationBase
    {
        /// <summary>
        /// The string backing fields start as null, so the matching getters return null until a
        /// value is assigned.
        /// </summary>
        private string title;
        private string premises;
        private string street;
        private string address;
        private string county;
        private string postCode;
        private string town;
        private string country;
        /// <summary>
        /// Distance and RawDistance are stored as given; nothing in this class converts between
        /// them or fixes their unit.
        /// </summary>
        private double rawDistance;
        private double distance;
        /// <summary>
        /// The int charges default to 0, so an Atm whose charge was never set reads the same as one
        /// set to a charge of 0.
        /// </summary>
        private int withdrawalCharge;
        private int depositCharge;
        private bool audio;
        private bool fiverNotes;
        /// <summary>
        /// Both enum fields start at their numeric value 0 until a setter runs.
        /// </summary>
        private AtmDepositCapability depositCapability;
        private AtmDepositDenomination depositDenomination;
        private bool depositForeignCurrencies;
        /// <summary>
        /// Each currency slot is a separate field and notifies on its own, so filling several slots
        /// raises one notification per slot that actually changes.
        /// </summary>
        private string currency1;
        private string currency2;
        private string currency3;
        private string currency4;
        private string currency5;
        private string location;
        private bool pinManagement;
        private bool wheelchair;

        /// <summary>
        /// When the last nearby notification for this favourite was shown; kept in the favourites
        /// tables.
        /// </summary>
        public System.DateTime LastNotified { get; set; }

        public string Title
        {
            get { return title; }
            set
            {
                // Ordinal string comparison; assigning an equal string raises no notification.
                if (title != value)
                {
                    title = value;
                    // The name string must match the property name exactly, because bindings look
                    // up the changed property by that text; if the property is renamed and this
                    // string is not, bound views stop refreshing.
                    OnPropertyChanged("Title");
                }
            }
        }

        public string Premises
        {
            get { return premises; }
            set
            {
                // String inequality compares contents, and null differs from the empty string, so
                // going from null to "" still raises "Premises".
                if (premises != value)
                {
                    premises = value;
                    OnPropertyChanged("Premises");
                }
            }
        }

        public string Street
        {
            get { return street; }
            set
            {
                if (street != value)
                {
                    // Notification happens after the field is stored, so a handler that reads
                    // Street already sees the new value.
                    street = value;
                    OnPropertyChanged("Street");
                }
            }
        }

        public string Address
        {
            get { return address; }
            set
            {
                if (address != value)
                {
                    address = value;
                    OnPropertyChanged("Address");
                }
            }
        }

        public string County
        {
            get { return county; }
            set
            {
                if (county != value)
                {
                    county = value;
                    OnPropertyChanged("County");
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
                    // Post codes are compared exactly as given, so changing only case or spacing,
                    // such as "ab1 2cd" to "AB1 2CD", still counts as a change and notifies.
                    postCode = value;
                    OnPropertyChanged("PostCode");
                }
            }
        }

        public string Town
        {
            get { return town; }
            set
            {
                if (town != value)
                {
                    town = value;
                    OnPropertyChanged("Town");
                }
            }
        }

        public string Country
        {
            get { return country; }
            set
            {
                if (country != value)
                {
                    country = value;
                    OnPropertyChanged("Country");
                }
            }
        }

        public double RawDistance
        {
            get { return rawDistance; }
            set
            {
                // Exact double comparison, so any tiny change in distance raises a notification.
                if (rawDistance != value)
                {
                    // The field is written before the event, so listeners reading RawDistance get
                    // the new number.
                    rawDistance = value;
                    OnPropertyChanged("RawDistance");
                }
            }
        }

        /// <summary>
        /// Distance is set independently of RawDistance; keep them in step when either one is set.
        /// </summary>
        public double Distance
        {
            get { return distance; }
            set
            {
                // Because NaN != NaN is true, assigning NaN over a stored NaN passes this test and
                // raises "Distance" on every such set.
                if (distance != value)
                {
                    distance = value;
                    OnPropertyChanged("Distance");
                }
            }
        }

        /// <summary>
        /// Charge is a whole number; its unit is not fixed here.
        /// </summary>
        public int WithdrawalCharge
        {
            get { return withdrawalCharge; }
            set
            {
                if (withdrawalCharge != value)
                {
                    // A change such as 0 to 150 notifies once, and setting 150 again raises
                    // nothing.
                    withdrawalCharge = value;
                    OnPropertyChanged("WithdrawalCharge");
                }
            }
        }

        public int DepositCharge
        {
            get { return depositCharge; }
            set
            {
                if (depositCharge != value)
                {
                    // The deposit charge is kept separately from the withdrawal charge, and the
                    // two never affect each other.
                    depositCharge = value;
                    OnPropertyChanged("DepositCharge");
                }
            }
        }

        public bool Audio
        {
            get { return audio; }
            set
            {
                // This guard means a value that is set again to the same bool, such as true over
                // true, stays silent.
                if (audio != value)
                {
                    audio = value;
                    OnPropertyChanged("Audio");
                }
            }
        }

        public bool FiverNotes
        {
            get { return fiverNotes; }
            set
            {
                if (fiverNotes != value)
                {
                    fiverNotes = value;
                    OnPropertyChanged("FiverNotes");
                }
            }
        }

        /// <summary>
        /// Defaults to Unknown (0) when never set.
        /// </summary>
        public AtmDepositCapability DepositCapability
        {
            get { return depositCapability; }
            set
            {
                // Enum inequality compares the underlying numbers, so an unnamed numeric value
                // cast to the enum is stored and notifies like a named one.
                if (depositCapability != value)
                {
                    depositCapability = value;
                    OnPropertyChanged("DepositCapability");
                }
            }
        }

        /// <summary>
        /// The default of this field is 0, which is not a named AtmDepositDenomination value, so an
        /// unset Atm does not read as Unknown.
        /// </summary>
        public AtmDepositDenomination DepositDenomination
        {
            get { return depositDenomination; }
            set
            {
                if (depositDenomination != value)
                {
                    // The setter accepts any value, including 0, and performs no range check
                    // against the named values.
                    depositDenomination = value;
                    OnPropertyChanged("DepositDenomination");
                }
            }
        }

        public bool DepositForeignCurrencies
        {
            get { return depositForeignCurrencies; }
            set
            {
                // This flag is stored apart from Currency1 to Currency5, and setting one does not
                // change the others.
                if (depositForeignCurrencies != value)
                {
                    depositForeignCurrencies = value;
                    OnPropertyChanged("DepositForeignCurrencies");
                }
            }
        }

        /// <summary>
        /// Currency1 to Currency5 are five separate slots; any may be null.
        /// </summary>
        public string Currency1
        {
            get { return currency1; }
            set
            {
                if (currency1 != value)
                {
                    // Null and "" are different values here, so clearing a slot from "" to null
                    // raises "Currency1".
                    currency1 = value;
                    OnPropertyChanged("Currency1");
                }
            }
        }

        public string Currency2
        {
            get { return currency2; }
            set
            {
                if (currency2 != value)
                {
                    currency2 = value;
                    OnPropertyChanged("Currency2");
                }
            }
        }

        public string Currency3
        {
            get { return currency3; }
            set
            {
                if (currency3 != value)
                {
                    currency3 = value;
                    OnPropertyChanged("Currency3");
                }
            }
        }

        public string Currency4
        {
            get { return currency4; }
            set
            {
                if (currency4 != value)
                {
                    currency4 = value;
                    OnPropertyChanged("Currency4");
                }
            }
        }

        public string Currency5
        {
            get { return currency5; }
            set
            {
                if (currency5 != value)
                {
                    // The fifth slot is the last one; this class has no list or count that gathers
                    // the five slots together.
                    currency5 = value;
                    OnPropertyChanged("Currency5");
                }
            }
        }

        public string Location
        {
            get { return location; }
            set
            {
                if (location != value)
                {
                    // Location is free text and is separate from the inherited Latitude and
                    // Longitude, so setting it leaves the coordinates unchanged.
                    location = value;
                    OnPropertyChanged("Location");
                }
            }
        }

        public bool PinManagement
        {
            get { return pinManagement; }
            set
            {
                if (pinManagement != value)
                {
                    // Like the other flags, the default is false until the setter is called.
                    pinManagement = value;
                    OnPropertyChanged("PinManagement");
                }
            }
        }

        public bool Wheelchair
        {
            get { return wheelchair; }
            set
            {
                if (wheelchair != value)
                {
                    // The setter only raises "Wheelchair" and does not touch any other property.
                    wheelchair = value;
                    OnPropertyChanged("Wheelchair");
                }
            }
        }
        /// <summary>
        /// Derived from Type and raises no notification of its own; LocationBase.Type only
        /// announces "Type" and "Identity".
        /// </summary>
        public bool CashbackAtTheTill
        {
            // The comparison is ordinal and case-sensitive: Type "ATM_CT" gives true, while
            // "atm_ct", "ATM" or a null Type give false.
            get { return Type == "ATM_CT"; }
        }
    }
}
