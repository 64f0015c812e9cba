/*
 * Code-behind for a list cell whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core.Controls.List
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AtmViewCell : ViewCell
    {
        public AtmViewCell()
        {
            // Builds the XAML-defined content; fields named in the XAML stay null until this runs.
            InitializeComponent();
        }
    }
}
