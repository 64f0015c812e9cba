using Xamarin.Forms;

using LannoVan.Core.Api.Entities;

namespace LannoVan.Core.ViewModels
{
    /// <summary>
    /// Base for all ViewModel types containing a single <see cref="LocationBase"/> instance.
    /// </summary>
    public abstract class LocationViewModelBase : BindableObject
    {
        /// <summary>
        /// Gets or sets the <see cref="LocationBase"/> object stored in this ViewModel.
        /// </summary>
        public LocationBase Location { get; protected set; }
    }
}
