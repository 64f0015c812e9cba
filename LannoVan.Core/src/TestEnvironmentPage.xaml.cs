/*
 * Shows the injected view model under a fixed title and, on each appearance, closes the app's
 * master menu, disables its swipe gesture and shows the navigation bar.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LannoVan.Core.ViewModels;

namespace LannoVan.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestEnvironmentPage : ContentPage
    {
        public TestEnvironmentPage(TestEnvironmentPageViewModel viewModel)
        {
            BindingContext = viewModel;
            Title = "Environment Details";
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The chained assignment sets both flags to false, so the menu is hidden and cannot be
            // swiped open.
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
            NavigationPage.SetHasNavigationBar(this, true);
        }
    }
}
