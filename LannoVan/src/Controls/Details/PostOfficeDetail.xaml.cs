/*
 * Shows the Post Office detail panel, with a heading built from the location name and a button
 * that opens the network banking link outside the app.
 */
using LannoVan.Utilities;
using LannoVan.ViewModels.Details;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Controls.Details
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class PostOfficeDetail : Detail<PostOfficeDetailViewModel>
    {
        public PostOfficeDetail()
        {
            this.InitializeComponent();
            Initialize();
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            // This replaces the base generator rather than wrapping it, and reads the current
            // binding context's location name each time it is called.
            detailHeadingConcatenator.Text = () =>
            {
                return $"{BindingContext.Location.LocationName} Post Office details, tap to close";
            };
        }

        protected override Layout<View> Heading => HeadingLayout;

        private async void NetworkBankingButton_Tapped(object sender, EventArgs e)
        {
            var url = PostOfficeUriBuilder.GetNetworkBanking();
            if (await Launcher.CanOpenAsync(url))
            {
                await Launcher.OpenAsync(url);
            }
        }
    }
}
