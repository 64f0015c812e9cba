/*
 * Holds one cash-machine location as a bindable object. Each property raises PropertyChanged only
 * when the new value differs from the stored one. The deposit fields arrive as single characters
 * and are mapped to enums before they reach here. CashbackAtTheTill is worked out from the
 * inherited Type rather than stored.
 */
namespace LannoVan.Api.Entities {
  /// <summary>
  /// Id, Type, coordinates and Identity come from LocationBase. AtmConverter fills this class's own
  /// fields, and LocationEntityConverter sets Id and the coordinates afterwards.
  /// </summary>
  public class Atm: LocationBase
  {
    private string title;
    private string premises;
    private string street;
    private string address;
    private string county;
    private string postCode;
    private string town;
    private string country;
    /// <summary>
    /// Both distances are copied from the response as they are; nothing here computes or converts
    /// them.
    /// </summary>
    private double rawDistance;
    private double distance;
    /// <summary>
    /// Read as an int straight from the "Charge" field, with no unit applied here.
    /// </summary>
    private int charge;
    private bool audio;
    private bool fiverNotes;
    /// <summary>
    /// Set from a single character in the response: 'A' or 'D' gives DepositCapable, and anything
    /// else gives Unknown.
    /// </summary>
    private AtmDepositCapability depositCapability;
    /// <summary>
    /// 'C', 'M' and 'N' map to coins only, notes and coins, and notes only; any other character
    /// gives Unknown.
    /// </summary>
    private AtmDepositDenomination depositDenomination;
    /// <summary>
    /// Filled from a 'Y' or 'N' character; any other character gives false.
    /// </summary>
    private bool depositForeignCurrencies;
    /// <summary>
    /// Up to five currency codes, one per slot, copied from Currency1 to Currency5 in the response;
    /// a slot whose key is missing stays null.
    /// </summary>
    private string currency1;
    private string currency2;
    private string currency3;
    private string currency4;
    private string currency5;
    private string location;
    /// <summary>
    /// Filled from the response key "PINManagement", whose capitals differ from this property's
    /// name.
    /// </summary>
    private bool pinManagement;
    private bool wheelchair;

    public string Title
    {
      get
      {
        return title;
      }
      set
      {
        // The check stops bindings from being told when the same value is written again. The
        // string != compares content, so an equal but separate string raises nothing.
        if (title != value)
        {
          title = value;
          OnPropertyChanged("Title");
        }
      }
    }

    public string Premises
    {
      get
      {
        return premises;
      }
      set
      {
        if (premises != value)
        {
          premises = value;
          OnPropertyChanged("Premises");
        }
      }
    }

    public string Street
    {
      get
      {
        return street;
      }
      set
      {
        if (street != value)
        {
          street = value;
          OnPropertyChanged("Street");
        }
      }
    }

    public string Address
    {
      get
      {
        return address;
      }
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
      get
      {
        return county;
      }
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
      get
      {
        return postCode;
      }
      set
      {
        if (postCode != value)
        {
          postCode = value;
          OnPropertyChanged("PostCode");
        }
      }
    }

    public string Town
    {
      get
      {
        return town;
      }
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
      get
      {
        return country;
      }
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
      get
      {
        return rawDistance;
      }
      set
      {
        // NaN never equals itself, so assigning NaN raises the notification on every set.
        if (rawDistance != value)
        {
          rawDistance = value;
          OnPropertyChanged("RawDistance");
        }
      }
    }

    public double Distance
    {
      get
      {
        return distance;
      }
      set
      {
        if (distance != value)
        {
          distance = value;
          OnPropertyChanged("Distance");
        }
      }
    }

    public int Charge
    {
      get
      {
        return charge;
      }
      set
      {
        if (charge != value)
        {
          charge = value;
          OnPropertyChanged("Charge");
        }
      }
    }

    public bool Audio
    {
      get
      {
        return audio;
      }
      set
      {
        if (audio != value)
        {
          audio = value;
          OnPropertyChanged("Audio");
        }
      }
    }

    public bool FiverNotes
    {
      get
      {
        return fiverNotes;
      }
      set
      {
        if (fiverNotes != value)
        {
          fiverNotes = value;
          OnPropertyChanged("FiverNotes");
        }
      }
    }

    public AtmDepositCapability DepositCapability
    {
      get
      {
        return depositCapability;
      }
      set
      {
        if (depositCapability != value)
        {
          depositCapability = value;
          OnPropertyChanged("DepositCapability");
        }
      }
    }

    public AtmDepositDenomination DepositDenomination
    {
      get
      {
        return depositDenomination;
      }
      set
      {
        if (depositDenomination != value)
        {
          depositDenomination = value;
          OnPropertyChanged("DepositDenomination");
        }
      }
    }

    public bool DepositForeignCurrencies
    {
      get
      {
        return depositForeignCurrencies;
      }
      set
      {
        if (depositForeignCurrencies != value)
        {
          depositForeignCurrencies = value;
          OnPropertyChanged("DepositForeignCurrencies");
        }
      }
    }

    public string Currency1
    {
      get
      {
        return currency1;
      }
      set
      {
        if (currency1 != value)
        {
          currency1 = value;
          OnPropertyChanged("Currency1");
        }
      }
    }

    public string Currency2
    {
      get
      {
        return currency2;
      }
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
      get
      {
        return currency3;
      }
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
      get
      {
        return currency4;
      }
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
      get
      {
        return currency5;
      }
      set
      {
        if (currency5 != value)
        {
          currency5 = value;
          OnPropertyChanged("Currency5");
        }
      }
    }

    public string Location
    {
      get
      {
        return location;
      }
      set
      {
        if (location != value)
        {
          location = value;
          OnPropertyChanged("Location");
        }
      }
    }

    public bool PinManagement
    {
      get
      {
        return pinManagement;
      }
      set
      {
        if (pinManagement != value)
        {
          pinManagement = value;
          OnPropertyChanged("PinManagement");
        }
      }
    }

    public bool Wheelchair
    {
      get
      {
        return wheelchair;
      }
      set
      {
        if (wheelchair != value)
        {
          wheelchair = value;
          OnPropertyChanged("Wheelchair");
        }
      }
    }

    /// <summary>
    /// True only when Type is exactly "ATM_CT": "ATM_CT" gives true, while "ATM" or null gives
    /// false. The Type setter raises notifications for Type and Identity but not for this property.
    /// </summary>
    public bool CashbackAtTheTill => this.Type == "ATM_CT";
  }
}
