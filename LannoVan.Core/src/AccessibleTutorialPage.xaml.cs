/*
 * Code-behind for a full-screen tutorial page that hides the navigation bar, blocks the hardware
 * back button unless allowed, and pops itself when finished.
 */
using System;
using FFImageLoading.Forms;
using LannoVan.Core.Controls;
using LannoVan.Core.Helpers;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AccessibleTutorialPage : ContentPage
  {
    public AccessibleTutorialPage()
    {
      InitializeComponent();

      NavigationPage.SetHasNavigationBar(this,false);
    }

    public bool AllowBackButton { get; set; }
    protected override bool OnBackButtonPressed()
    {
      // Returning true marks the press as handled, so back is blocked while AllowBackButton is
      // false, its default.
      return AllowBackButton == false;
    }

    async void OnFinished(object sender, EventArgs e)
    {
      DebugHelpers.L("Finished!");
      await Navigation.PopAsync();

    }
  }
}
