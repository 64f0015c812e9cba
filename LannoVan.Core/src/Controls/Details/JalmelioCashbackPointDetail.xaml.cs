/*
 * Builds the cashback point detail view, giving it a heading label for screen readers that uses
 * LinkConstants.CashbackPoints. Its button opens a fixed feedback form outside the app. The
 * constructor builds the XAML before Initialize, because the base needs HeadingLayout to exist.
 */
using LannoVan.Core.Constants;
using LannoVan.Core.ViewModels.Details;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core.Controls.Details
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JalmelioCashbackPointDetail : Detail<JalmelioCashbackPointDetailViewModel>
    {
        public JalmelioCashbackPointDetail()
        {
            InitializeComponent();

            Initialize();
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Read on each request, this needs BindingContext and Location set, and gives "<name>
            // <CashbackPoints> details, use this to close".
            detailHeadingConcatenator.Text = () => $"{BindingContext.Location.LocationName} {LinkConstants.CashbackPoints} details, use this to close";
        }

        protected override Layout<View> Heading => HeadingLayout;

        async void WhatIsCashbackPointButton_Tapped(object sender, EventArgs e)
        {
            // The address is fixed and does not depend on the location or the test environment.
            Uri url = new Uri($"https://www.jalmelio.co.uk/forms/cash-back-with-purchase/feedback/");
            if (await Launcher.CanOpenAsync(url))
                await Launcher.OpenAsync(url);
        }
    }
}
