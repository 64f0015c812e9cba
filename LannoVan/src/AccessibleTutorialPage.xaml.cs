/*
 * Shows a tutorial page without a navigation bar, blocks the hardware back button unless allowed,
 * and removes itself from the navigation stack when finished.
 */
using LannoVan.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessibleTutorialPage : ContentPage
    {
        public AccessibleTutorialPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public bool AllowBackButton { get; set; }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page stays open unless
            // AllowBackButton is true.
            return !AllowBackButton;
        }

        private async void OnFinished(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
