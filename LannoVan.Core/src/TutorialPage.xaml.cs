/*
 * Shows a full-screen tutorial carousel and closes the page when a step model in it reports that
 * it is finished or skipped. Step events are hooked up in OnAppearing and removed in
 * OnDisappearing, so the handlers only run while the page is shown. A skip from a step and a
 * hardware back press take the same path: when AskBeforeSkipping is set, the user confirms first,
 * and then the page is popped from the navigation stack.
 */
using System;
using System.Threading.Tasks;
using LannoVan.Core.Tutorial;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using LannoVan.Core.Constants;
using System.Runtime.CompilerServices;

namespace LannoVan.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialPage : ContentPage
    {
        public static readonly Color LinkBackgroundColor = Color.FromHex("#356aba");
        public static readonly string FindText = LinkConstants.FindTutorialText;
        public static readonly string PageTwoText = LinkConstants.TutorialPageTwoText;
        public static readonly string PageFourText = LinkConstants.TutorialPageFourText;
        
        public TutorialPage()
        {
            InitializeComponent();

            this.On<iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// When true, both skip paths show a Yes/No alert and pop the page only on Yes.
        /// </summary>
        public bool AskBeforeSkipping { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only items deriving from TutorialStepModelBase are wired up, and other items are
            // ignored. These subscriptions must be paired with the removals in OnDisappearing, or
            // handlers would pile up each time the page reappears.
            foreach(var item in carousel.ItemsSource)
            {                
                if (item is TutorialStepModelBase model)
                {
                    model.Skipped += OnSkipped;
                    model.Finished += OnFinished;                    
                }
            }
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            // Closes the master menu and turns off its swipe gesture while the tutorial is
            // showing.
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            foreach (var item in carousel.ItemsSource)
            {
                if (item is TutorialStepModelBase model)
                {
                    model.Skipped -= OnSkipped;
                    model.Finished -= OnFinished;
                }
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }

        async void OnFinished(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void OnSkipped(object sender, EventArgs e)
        {
            if(AskBeforeSkipping)
            {
                if (!await AskUserForSkipConfirmation())
                    return;
            }
            await Navigation.PopAsync();
        }

        async Task<bool> AskUserForSkipConfirmation()
        {
            // Resolves to true when the user taps "Yes".
            return await DisplayAlert("Skip the quick start guide?", "You can always revisit the quick start guide later on from within the menu of the app.", "Yes", "No").ConfigureAwait(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // This override is synchronous and cannot await the alert, so the prompt is queued on
            // the main thread. Returning true marks the back press as handled, so the page closes
            // only through the PopAsync below.
            Device.BeginInvokeOnMainThread(async () =>
            { 
                if(AskBeforeSkipping)
                {
                    if (!await AskUserForSkipConfirmation())
                        return;
                }
                await Navigation.PopAsync();
            });
            return true;
        }
    }
}
