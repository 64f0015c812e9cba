/*
 * Bridges MessagingCenter accessibility messages to native Android views: an announcement message
 * makes the sender's view speak the text, and a focus message sends accessibility-focus and focus
 * events to it. Start subscribes once for the app's lifetime, and each handler does nothing when
 * accessibility is off or the sender has no rendered native view.
 */
using Android.App;
using Android.Views;
using Android.Views.Accessibility;
using LannoVan.Core.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace LannoVan.Droid.Renderers
{
    public static class AccessibilityListener
    {
        private static bool listening;
        private static AccessibilityManager accessibilityManager;

        public static void Start()
        {
            // Guards against a second subscription, which would make every message handled twice.
            if (listening)
                return;

            listening = true;
            accessibilityManager = Android.App.Application.Context.GetSystemService("accessibility") as AccessibilityManager;
            
            // The class is static, so its type object serves as the subscriber key.
            MessagingCenter.Subscribe<BindableObject, string>(typeof(AccessibilityListener), AndroidAccessibility.AnnouncementMessageName, (sender, message) =>
            {
                var renderer = Platform.GetRenderer(sender as VisualElement);
                // IsEnabled is read for each message, so turning accessibility on or off after
                // Start is respected.
                if (accessibilityManager?.IsEnabled == true)
                {
                    if (renderer?.View != null)
                    {
                        var eventObj = AccessibilityEvent.Obtain();
                        renderer.View.OnInitializeAccessibilityEvent(eventObj);
                        eventObj.Text.Add(new Java.Lang.String(message));
                        renderer.View.AnnounceForAccessibility(message);
                    }
                }
            });

            MessagingCenter.Subscribe<BindableObject>(typeof(AccessibilityListener), AndroidAccessibility.FocusMessageName, (sender) =>
            {
                var renderer = Platform.GetRenderer(sender as VisualElement);
                if (accessibilityManager?.IsEnabled == true)
                {
                    if (renderer?.View != null)
                    {
                        renderer.View.SendAccessibilityEvent(EventTypes.ViewAccessibilityFocused);
                        renderer.View.SendAccessibilityEvent(EventTypes.ViewFocused);
                        System.Console.WriteLine("ATM_DBG ViewAccFocused called");
                    }
                }
            }
            );
        }
    }
}
