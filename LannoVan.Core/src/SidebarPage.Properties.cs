/*
 * Holds the sidebar page's static link targets, link colour and bindable properties, and a handler
 * that raises a change notification for IsPresented and, when the page opens, sends screen-reader
 * focus to IWantToLabel on iOS and Android.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LannoVan.Core.Controls;
using LannoVan.Core.Constants;

namespace LannoVan.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SidebarPage : ContentPage
    {
        /// <summary>
        /// Relative paths that get appended to the test or production site base.
        /// </summary>
        private static string adviceTargetUrl = "/mobile-application/apps-advice-and-guidance";
        private static string aboutTargetUrl = "/mobile-application/apps-about-us";

        /// <summary>
        /// Static readonly fields are set once at type initialization, so
        /// App.IsInternalTestEnvironment is read only then and later changes are not picked up.
        /// </summary>
        public static readonly string AdviceUrl = App.IsInternalTestEnvironment ? LinkConstants.Urls.Website.TestSite + adviceTargetUrl : LinkConstants.Urls.Website.ProdSite + adviceTargetUrl;
        public static readonly string AboutLinkUrl = App.IsInternalTestEnvironment ? LinkConstants.Urls.Website.TestSite + aboutTargetUrl : LinkConstants.Urls.Website.ProdSite + aboutTargetUrl;
        public static readonly Color LinkBlue = Color.FromHex(HexColourConstants.LinkBlue);

        /// <summary>
        /// Attached property with a null default.
        /// </summary>
        public static readonly BindableProperty ConcatenatorProperty =
            BindableProperty.CreateAttached("Concatenator", typeof(AccessibilityChildLabelConcatenator), typeof(Layout<View>), default(AccessibilityChildLabelConcatenator));

        /// <summary>
        /// Defaults to an empty string and flows one way only.
        /// </summary>
        public static readonly BindableProperty InstitutionSubtextProperty =
            BindableProperty.Create(nameof(InstitutionSubtext), typeof(string), typeof(SidebarPage), string.Empty, BindingMode.OneWay);

        void IsPresentedChanged(object sender, EventArgs e)
        {
            // Notification comes first so bindings see the new state.
            OnPropertyChanged(nameof(IsPresented));

            // Closing the page sends no accessibility event.
            if (IsPresented)
            {
                iOSAccessibility.SendScreenChangedNotification(IWantToLabel);
                AndroidAccessibility.SendFocusEvent(IWantToLabel);
            }
        }
    }
}
