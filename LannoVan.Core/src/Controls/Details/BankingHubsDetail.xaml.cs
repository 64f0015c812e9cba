/*
 * Builds the banking hub detail view, giving it a heading label for screen readers and a button
 * that opens a network banking link. The link comes from BankingHubsUriBuilder, using the bound
 * location's UrlName, and opens outside the app.
 */
using LannoVan.Core.Utilities;
using LannoVan.Core.ViewModels.Details;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core.Controls.Details
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BankingHubsDetail : Detail<BankingHubsDetailViewModel>
    {
        public BankingHubsDetail()
        {
            InitializeComponent();

            Initialize();
        }

        protected override void Initialize()
        {
            base.Initialize();
            // The lambda runs each time the text is requested, so it always uses the current
            // BindingContext's LocationName. BindingContext and its Location must therefore be set
            // by then.
            detailHeadingConcatenator.Text = () => $"{BindingContext.Location.LocationName} Banking hubs details, use this to close";
        }

        protected override Layout<View> Heading => HeadingLayout;

        async void NetworkBankingButton_Tapped(object sender, EventArgs e)
        {
            Uri url = BankingHubsUriBuilder.GetNetworkBanking(BindingContext.Location.UrlName);
            // If CanOpenAsync reports false, the tap does nothing.
            if (await Launcher.CanOpenAsync(url))
                await Launcher.OpenAsync(url);
        }
    }
}
