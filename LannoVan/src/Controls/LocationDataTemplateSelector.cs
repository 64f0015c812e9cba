/*
 * Picks a list-item template from the runtime type of the Location held by a LocationViewModelBase
 * item, returning the Atm or PostOffice template assigned to the selector.
 */
using System;
using LannoVan.Api.Entities;
using LannoVan.ViewModels;
using Xamarin.Forms;

namespace LannoVan.Controls
{
    public class LocationDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Atm
        {
            get;
            set;
        }
        public DataTemplate PostOffice
        {
            get;
            set;
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var itemAsViewModel = item as LocationViewModelBase;

            // Items that are not LocationViewModelBase throw instead of falling back to a
            // template.
            if (!(item is LocationViewModelBase))
            {
                throw new NotImplementedException();
            }
            var location = itemAsViewModel.Location;

            // Type patterns never match null, so a null Location also reaches default and throws.
            switch (location)
            {
                case Atm atm:
                    return Atm;
                case PostOffice postOffice:
                    return PostOffice;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
