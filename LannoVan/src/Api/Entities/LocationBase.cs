/*
 * Shared base for each location entity. It stores coordinates, Id and Type with change
 * notification through Xamarin.Forms BindableObject, and exposes Identity, a LocationIdentity
 * built fresh from Type and Id on every read.
 */
using LannoVan.Api.ValueObjects;
using System.Diagnostics;
using Xamarin.Forms;

namespace LannoVan.Api.Entities {
	/// <summary>
	/// The debugger shows each instance by its Identity, which formats as "Type/Id".
	/// </summary>
	[DebuggerDisplay("{Identity}")]
  public abstract class LocationBase: BindableObject
  {
    private double latitude;
    private double longitude;
    private string id;
    private string type;

    public double Latitude
    {
      get
      {
        return latitude;
      }
      set
      {
        if (latitude != value)
        {
          latitude = value;
          OnPropertyChanged("Latitude");
        }
      }
    }

    public double Longitude
    {
      get
      {
        return longitude;
      }
      set
      {
        if (longitude != value)
        {
          longitude = value;
          OnPropertyChanged("Longitude");
        }
      }
    }

    public string Id
    {
      get
      {
        return id;
      }
      set
      {
        // Identity is computed from Id, so changing Id also raises Identity for any binding to it.
        if (id != value)
        {
          id = value;
          OnPropertyChanged("Id");
          OnPropertyChanged("Identity");
        }
      }
    }

    public string Type
    {
      get
      {
        return type;
      }
      set
      {
        if (type != value)
        {
          type = value;
          OnPropertyChanged("Type");
          OnPropertyChanged("Identity");
        }
      }
    }

    public LocationIdentity Identity => new LocationIdentity(this.Type, this.Id);
  }
}
