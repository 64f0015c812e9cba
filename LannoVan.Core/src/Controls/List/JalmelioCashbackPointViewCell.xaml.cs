/*
 * A list cell whose layout comes from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core.Controls.List
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JalmelioCashbackPointViewCell : ViewCell
    {
        public JalmelioCashbackPointViewCell()
        {
            // Builds the cell's XAML-defined view; without this call the cell shows nothing.
            InitializeComponent();
        }
    }
}
