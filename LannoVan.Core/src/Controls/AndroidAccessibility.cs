/*
 * Adds Android-only accessibility settings to Xamarin.Forms views as attached properties, and
 * sends focus and announcement messages through MessagingCenter. Changing any of the four public
 * properties calls BindToView, which records the property's name in a per-object set and attaches
 * a routing effect to the view once. The platform effect can then read that set to apply only the
 * properties that were set on the view. The public setters also record the name before assigning
 * the value, so a value set through them is listed even when assigning it raises no change
 * callback.
 */
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

namespace LannoVan.Core.Controls
{
    public static class AndroidAccessibility
    {
        /// <summary>
        /// Xamarin.Forms resolves a RoutingEffect by its ID, so this resolves to the platform
        /// effect registered under "lannoVan.AndroidAccessibility", and nothing happens on a
        /// platform with no such effect.
        /// </summary>
        public class AddAndroidAccessibilityEffect : RoutingEffect
        {
            public AddAndroidAccessibilityEffect() : base("lannoVan.AndroidAccessibility")
            {
            }
        }

        /// <summary>
        /// Subscribers must use these exact strings, spelling included, or they never receive the
        /// message.
        /// </summary>
        public static readonly string FocusMessageName = "AndroidAcessibilityEventTypeViewFocused";
        public static readonly string AnnouncementMessageName = "AndroidAccessibilityEventTypeAnnouncement";

        /// <summary>
        /// Per-view flag that keeps BindToView from adding a second effect each time another
        /// property changes.
        /// </summary>
        public static BindableProperty _AlreadyAttachedProperty = BindableProperty.CreateAttached("_AlreadyAttached", typeof(bool), typeof(AndroidAccessibility), default(bool));

        /// <summary>
        /// Each change callback passes its own name, so a view that sets ContentDescription and
        /// then Focusable ends with both names in its set but still only one effect.
        /// </summary>
        public static BindableProperty ContentDescriptionProperty = BindableProperty.CreateAttached("ContentDescription", typeof(string), typeof(AndroidAccessibility), default(string), propertyChanged: (a, b, c) => BindToView(a, b, c, "ContentDescription"));
        public static BindableProperty FocusableProperty = BindableProperty.CreateAttached("Focusable", typeof(bool), typeof(AndroidAccessibility), true, propertyChanged: (a, b, c) => BindToView(a, b, c, "Focusable"));
        public static BindableProperty ImportantForAccessibilityProperty = BindableProperty.CreateAttached("ImportantForAccessibility", typeof(ImportantForAccessibility), typeof(AndroidAccessibility), ImportantForAccessibility.Auto, propertyChanged: (a, b, c) => BindToView(a, b, c, "ImportantForAccessibility"));
        public static BindableProperty ClickableActionProperty = BindableProperty.CreateAttached("ClickableAction", typeof(string), typeof(AndroidAccessibility), "", propertyChanged: (a, b, c) => BindToView(a, b, c, "ClickableAction"));

        /// <summary>
        /// The defaultValueCreator gives each object its own set instead of one instance shared by
        /// every view.
        /// </summary>
        internal static BindableProperty _SetPropertiesProperty = BindableProperty.CreateAttached("_SetProperties", typeof(HashSet<string>), typeof(AndroidAccessibility), default(HashSet<string>), defaultValueCreator: (a) => new HashSet<string>());

        public static void BindToView(BindableObject obj, object oldValue, object newValue, string propertyName = null)
        {
            // On any other platform it returns before recording the name, so the set stays empty
            // there.
            if (Device.RuntimePlatform != Device.Android)
                return;

            if (!string.IsNullOrWhiteSpace(propertyName))
            {
                GetSetPropertiesList(obj).Add(propertyName);
            }

            var view = obj as View;

            // The flag is checked instead of searching Effects, so an effect added by another
            // route is not seen here.
            if (!(bool)view.GetValue(_AlreadyAttachedProperty))
            {
                view.Effects.Add(new AddAndroidAccessibilityEffect());

                view.SetValue(_AlreadyAttachedProperty, true);
            }

            return;


        }

        public static HashSet<string> GetSetPropertiesList(BindableObject view)
            => view.GetValue(_SetPropertiesProperty) as HashSet<string>;


        public static string GetContentDescription(BindableObject view) => view.GetValue(ContentDescriptionProperty) as string;

        /// <summary>
        /// A value equal to the current one raises no change callback, so the name is recorded here
        /// before the value is assigned.
        /// </summary>
        public static void SetContentDescription(BindableObject view, string value)
        {
            GetSetPropertiesList(view).Add(ContentDescriptionProperty.PropertyName);

            view.SetValue(ContentDescriptionProperty, value);
        }
        public static bool GetFocusable(BindableObject view) => (bool)view.GetValue(FocusableProperty);
        public static void SetFocusable(BindableObject view, bool value)
        {
            GetSetPropertiesList(view).Add(FocusableProperty.PropertyName);
            view.SetValue(FocusableProperty, value);

        }

        public static ImportantForAccessibility GetImportantForAccessibility(BindableObject view) => (ImportantForAccessibility)view.GetValue(ImportantForAccessibilityProperty);
        public static void SetImportantForAccessibility(BindableObject view, ImportantForAccessibility value)
        {
            GetSetPropertiesList(view).Add(ImportantForAccessibilityProperty.PropertyName);
            view.SetValue(ImportantForAccessibilityProperty, value);
        }

        public static string GetClickableAction(BindableObject view) => (string)view.GetValue(ClickableActionProperty);
        /// <summary>
        /// With no message given, the stored value is "", the same as the property's default.
        /// </summary>
        public static void SetClickableAction(BindableObject view, string message = "")
        {
            GetSetPropertiesList(view).Add(ClickableActionProperty.PropertyName);

            view.SetValue(ClickableActionProperty, message);
        }

        /// <summary>
        /// Sent with the view as sender and no argument, so subscribers must listen for
        /// BindableObject senders with no payload.
        /// </summary>
        public static void SendFocusEvent(BindableObject view)
        {
            MessagingCenter.Send(view, FocusMessageName);
        }

        /// <summary>
        /// Sent with a string argument, so a subscriber must subscribe with a string argument type
        /// to receive it.
        /// </summary>
        public static void SendAnnouncementEvent(BindableObject view, string message)
        {
            MessagingCenter.Send(view, AnnouncementMessageName, message);
        }

        /// <summary>
        /// Objects that are not a View have no Effects, so they are ignored.
        /// </summary>
        private static void AddRemoveEffect(BindableObject bindable, bool add)
        {

            var view = bindable as View;

            if (view == null)
            {
                return;
            }

            if (add)
            {
                // With an empty collection no search is needed; otherwise the effect is only added
                // when none of its type is present.
                if (view.Effects.Count == 0)
                {
                    view.Effects.Add(new AddAndroidAccessibilityEffect());
                }
                else
                {
                    var existingEffect = view.Effects.FirstOrDefault(e => e is AddAndroidAccessibilityEffect);

                    if (existingEffect == null)
                    {
                        view.Effects.Add(new AddAndroidAccessibilityEffect());
                    }
                }
            }
            else
            {
                // Removes only the first matching effect found, so any duplicate would remain.
                var existingEffect = view.Effects.FirstOrDefault(e => e is AddAndroidAccessibilityEffect);

                if (existingEffect != null)
                {
                    view.Effects.Remove(existingEffect);
                }
            }
        }
    }
}
