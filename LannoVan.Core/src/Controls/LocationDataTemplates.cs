using LannoVan.Core.Controls.Details;
using LannoVan.Core.Controls.List;
using Xamarin.Forms;

namespace LannoVan.Core.Controls
{
    /// <summary>
    /// Builds one list row or detail view for the map page's template selectors; DataTemplate is
    /// the content a DataTemplate creates. Rows and details bind to the item or view model they
    /// are given, so the page adds no bindings of its own.
    /// </summary>
    public abstract class LocationLayoutDataTemplate<T> where T : BindableObject, new()
    {
        public T DataTemplate { get; } = new T();

        public void SetBindings(MapPage mapPage)
        {
        }
    }

    public class AtmAddressLayoutDataTemplate : LocationLayoutDataTemplate<AtmViewCell> { }

    public class PostOfficeAddressLayoutDataTemplate : LocationLayoutDataTemplate<PostOfficeViewCell> { }

    public class BankingHubAddressLayoutDataTemplate : LocationLayoutDataTemplate<BankingHubViewCell> { }

    public class JalmelioCashbackPointLayoutDataTemplate : LocationLayoutDataTemplate<JalmelioCashbackPointViewCell> { }

    public class LocationDetailFrameAtmDataTemplate : LocationLayoutDataTemplate<AtmDetail> { }

    public class LocationDetailFramePostOfficeDataTemplate : LocationLayoutDataTemplate<PostOfficeDetail> { }

    public class LocationDetailFrameBankingHubDataTemplate : LocationLayoutDataTemplate<BankingHubsDetail> { }

    public class LocationDetailFrameJalmelioCashbackPointDataTemplate : LocationLayoutDataTemplate<JalmelioCashbackPointDetail> { }
}
