/*
 * Holds a post office's five address lines, postcode, location name and opening-hours rows as
 * properties that call the inherited OnPropertyChanged when set. Each setter first compares the
 * new value with the stored one and skips both the store and the notice when they are equal.
 * IsOpenAtDateTime leaves the open-or-closed decision to each opening-hours row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LannoVan.Api.Entities
{
  /// <summary>
  /// Bindable post-office record; opening hours come as a list of per-day rows.
  /// </summary>
  public class PostOffice: LocationBase
  {
    /// <summary>
    /// These backing fields are assigned only in their property setters in this class, so every
    /// change made here goes through a notice.
    /// </summary>
    private string address1;
    private string address2;
    private string address3;
    private string address4;
    private string address5;
    private string postCode;
    private string locationName;
    private IList<PostOfficeOpeningHours> openingHours;

    public string Address1
    {
      get
      {
        return address1;
      }
      set
      {
        // String != compares contents, so setting the same text again raises nothing, while going
        // from null to an empty string counts as a change and notifies.
        if (address1 != value)
        {
          address1 = value;
          // The name passed must equal the property name exactly for listeners to tie the notice
          // to this property.
          OnPropertyChanged("Address1");
        }
      }
    }

    public string Address2
    {
      get
      {
        return address2;
      }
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
      get
      {
        return address3;
      }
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
      get
      {
        return address4;
      }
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
      get
      {
        return address5;
      }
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

    public string LocationName
    {
      get
      {
        return locationName;
      }
      set
      {
        if (locationName != value)
        {
          locationName = value;
          OnPropertyChanged("LocationName");
        }
      }
    }

    public IList<PostOfficeOpeningHours> OpeningHours
    {
      get
      {
        return openingHours;
      }
      set
      {
        // Compares by reference only, so changing items inside the existing list raises no notice.
        if (openingHours != value)
        {
          openingHours = value;
          OnPropertyChanged("OpeningHours");
        }
      }
    }

    /// <summary>
    /// Open if any row says it is open at that time. With null or empty hours the result is false.
    /// </summary>
    public bool IsOpenAtDateTime(DateTime dateTime)
    {
      // Any stops at the first row that reports open. For example, a closed row followed by an
      // open one still gives true.
      return this.OpeningHours?.Any(o => o.IsOpenAtDateTime(dateTime)) ?? false;
    }
  }
}
