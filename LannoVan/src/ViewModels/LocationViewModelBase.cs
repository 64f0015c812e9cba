/*
 * Bindable base that holds the location a view model shows. Only subclasses can set it.
 */
using LannoVan.Api.Entities;
using Xamarin.Forms;

namespace LannoVan.ViewModels
{
    public abstract class LocationViewModelBase : BindableObject
    {
        public LocationBase Location { get; protected set; }
    }
}
