/*
 * Reports a screen reader as on only when an enabled spoken-feedback accessibility service has an
 * id ending in TalkBackService; other spoken services, and a missing AccessibilityManager, give
 * false.
 */
using Android.App;
using Android.Views.Accessibility;
using LannoVan.Core.Helpers;
using System.Linq;

namespace LannoVan.Droid.Helpers
{
    public class AndroidScreenReaderState : IScreenReaderState
    {
        public bool IsScreenReaderEnabled()
        {
            var accessibilityManager = Application.Context.GetSystemService("accessibility") as AccessibilityManager;
            if (accessibilityManager == null)
                return false;

            var enabledServicesList = accessibilityManager.GetEnabledAccessibilityServiceList(Android.AccessibilityServices.FeedbackFlags.Spoken);
            return enabledServicesList.Any(a => a.Id.EndsWith("TalkBackService"));
        }
    }
}
