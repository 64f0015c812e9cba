/*
 * Code-behind for a list cell whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Controls.List {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AtmViewCell : ViewCell {

		public AtmViewCell() {
			// Builds this cell's XAML-defined view before anything uses it.
			InitializeComponent();
		}
    }
}
