using System;
using LannoVan.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core
{
    /// <summary>
    /// Explains why the app asks for the location and passes the user's answer to the view model.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisclosurePage : ContentPage
    {
        readonly DisclosureViewModel viewModel;

        public DisclosurePage(DisclosureViewModel viewModel)
        {
            this.viewModel = viewModel;
            BindingContext = viewModel;
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        void Accept_Clicked(object sender, EventArgs e) => viewModel.CallShowPermission(true);

        void Decline_Clicked(object sender, EventArgs e) => viewModel.CallShowPermission(false);
    }
}
