/*
 * Defines a list cell whose layout comes from XAML that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Controls.List
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class PostOfficeViewCell : ViewCell 
    {
        public PostOfficeViewCell()
        {
            // Loads the views declared in the XAML; must run before any of them are used.
            InitializeComponent();
        }
    }
}
