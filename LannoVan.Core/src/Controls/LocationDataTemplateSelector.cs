/*
 * Chooses the item template for a location entry from the runtime type of the Location held by its
 * LocationViewModelBase. It returns one of four templates assigned through the public properties.
 */
using System;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.ViewModels;
using Xamarin.Forms;

namespace LannoVan.Core.Controls
{
    public class LocationDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? Atm { get; set; }

        public DataTemplate? PostOffice { get; set; }

        public DataTemplate? BankingHub { get; set; }

        public DataTemplate? JalmelioCashbackPoint { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject? container)
        {
            // Any item that is not a LocationViewModelBase throws, so the selector only works for
            // lists bound to location view models.
            if (item is not LocationViewModelBase locationViewModelBase)
                throw new NotImplementedException();

            var location = locationViewModelBase.Location;

            switch (location)
            {
                case Atm _:
                    // The null-forgiving operator only silences the compiler. If a template
                    // property was never assigned, null is returned for that location type.
                    return Atm!;
                case PostOffice _:
                    return PostOffice!;
                case BankingHubs _:
                    return BankingHub!;
                case JalmelioCashbackPoint _:
                    return JalmelioCashbackPoint!;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
