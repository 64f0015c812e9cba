/*
 * Code-behind for a Xamarin.Forms list cell whose layout is compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace LannoVan.Core.Controls.List
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BankingHubViewCell : Xamarin.Forms.ViewCell
	{
		public BankingHubViewCell()
		{
			// Builds the cell's views from its XAML markup.
			InitializeComponent();
		}
	}
}
