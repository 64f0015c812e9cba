/*
 * Builds the Post Office detail view, giving it a heading label for screen readers and a network
 * banking button. Unlike the banking hub view, the link comes from PostOfficeUriBuilder with no
 * location argument, so every Post Office opens the same address outside the app.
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
    public partial class PostOfficeDetail : Detail<PostOfficeDetailViewModel>
    {
        public PostOfficeDetail()
        {
            InitializeComponent();

            Initialize();
        }

        protected override void Initialize()
        {
            base.Initialize();
            // This is evaluated lazily, so it needs BindingContext.Location whenever the label
            // text is read.
            detailHeadingConcatenator.Text = () => $"{BindingContext.Location.LocationName} Post Office details, use this to close";
        }

        protected override Layout<View> Heading => HeadingLayout;

        async void NetworkBankingButton_Tapped(object sender, EventArgs e)
        {
            Uri url = PostOfficeUriBuilder.GetNetworkBanking();

            // The URL opens in an external app only when the launcher reports it can handle it;
            // otherwise the tap does nothing.
            if (await Launcher.CanOpenAsync(url))
                await Launcher.OpenAsync(url);
        }
    }
}
