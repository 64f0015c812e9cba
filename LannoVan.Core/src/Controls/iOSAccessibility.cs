/*
 * Attached properties and messaging helpers for iOS accessibility settings on shared Xamarin.Forms
 * elements. Setting any attached property records its name in a per-object set. On iOS, the
 * property-changed path through BindToView also adds an AddiOSAccessibilityEffect to a View once,
 * guarded by a hidden flag property. The Send methods publish notification requests through
 * MessagingCenter, carrying either a view or a text message plus a delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
#nullable enable

namespace LannoVan.Core.Controls
{
    public static class iOSAccessibility
    {
        /// <summary>
        /// The Send methods use these names as MessagingCenter message keys with
        /// typeof(iOSAccessibility) as the sender. A subscriber has to use the same sender type and
        /// name to receive them.
        /// </summary>
        public static readonly string LayoutChangedMessageName = "UIAccessibilityLayoutChangedNotification";
        public static readonly string ScreenChangedMessageName = "UIAccessibilityScreenChangedNotification";
        public static readonly string AnnouncementMessageName = "UIAccessibilityAnnouncementNotification";

        /// <summary>
        /// This flag marks that BindToView already added the effect to this view. Later property
        /// changes then do not stack extra effect instances.
        /// </summary>
        public static BindableProperty _AlreadyAttachedProperty =
            BindableProperty.CreateAttached("_AlreadyAttached", typeof(bool), typeof(iOSAccessibility), false);
        /// <summary>
        /// Each public attached property reports its own name to BindToView when its value changes,
        /// which records the name and ensures the effect is present.
        /// </summary>
        public static BindableProperty AccessibilityLabelProperty =
            BindableProperty.CreateAttached("AccessibilityLabel", typeof(string), typeof(iOSAccessibility), default(string),
                propertyChanged: (a, b, c) => BindToView(a, b, c, "AccessibilityLabel"));

        public static BindableProperty AccessibilityElementsHiddenProperty =
            BindableProperty.CreateAttached("AccessibilityElementsHidden", typeof(bool), typeof(iOSAccessibility), false,
                propertyChanged: (a, b, c) => BindToView(a, b, c, "AccessibilityElementsHidden"));

        public static BindableProperty AccessibilityTraitsProperty =
            BindableProperty.CreateAttached("AccessibilityTraits", typeof(UIAccessibilityTraits), typeof(iOSAccessibility), UIAccessibilityTraits.None,
                propertyChanged: (a, b, c) => BindToView(a, b, c, "AccessibilityTraits"));

        public static BindableProperty AccessibilityValueProperty =
            BindableProperty.CreateAttached("AccessibilityValue", typeof(string), typeof(iOSAccessibility), default(string),
                propertyChanged: (a, b, c) => BindToView(a, b, c, "AccessibilityValue"));

        public static BindableProperty ShouldGroupAccessibilityChildrenProperty =
            BindableProperty.CreateAttached("ShouldGroupAccessibilityChildren", typeof(bool), typeof(iOSAccessibility), false,
                propertyChanged: (a, b, c) => BindToView(a, b, c, "ShouldGroupAccessibilityChildren"));

        /// <summary>
        /// Nullable with a null default, so "not set" can be told apart from an explicit false.
        /// </summary>
        public static BindableProperty IsAccessibleElementProperty =
            BindableProperty.CreateAttached("IsAccessibleElement", typeof(bool?), typeof(iOSAccessibility), default(bool?),
                propertyChanged: (a, b, c) => BindToView(a, b, c, "IsAccessibleElement"));

        public static BindableProperty AccessibilityViewIsModalProperty =
            BindableProperty.CreateAttached("AccessibilityViewIsModal", typeof(bool?), typeof(iOSAccessibility), default(bool?),
                propertyChanged: (a, b, c) => BindToView(a, b, c, "AccessibilityViewIsModal"));

        /// <summary>
        /// The defaultValueCreator gives each object its own new set on first read. A single shared
        /// default instance would mix the recorded names of different views.
        /// </summary>
        internal static BindableProperty _SetPropertiesProperty =
            BindableProperty.CreateAttached("_SetProperties", typeof(HashSet<string>), typeof(iOSAccessibility), default(HashSet<string>), defaultValueCreator: (a) => new HashSet<string>());

        public static readonly int ReasonableDelayMilliseconds = 100;

        /// <summary>
        /// On any platform other than iOS this returns at once, so neither the name nor the effect
        /// is recorded through this path. Objects that are not a View get their name recorded but
        /// never get an effect.
        /// </summary>
        public static void BindToView(BindableObject obj, object oldValue, object newValue, string? propertyName = null)
        {
            if (Device.RuntimePlatform != Device.iOS)
                return;

            // A null or blank property name is skipped. The lambdas above always pass a literal
            // name.
            if (!string.IsNullOrWhiteSpace(propertyName))
                GetSetPropertiesList(obj).Add(propertyName!);

            if (obj is View view)
            {
                // The flag is checked before adding, so only the first changed property on a view
                // adds the effect.
                if (!((bool)view.GetValue(_AlreadyAttachedProperty)))
                {
                    view.Effects.Add(new AddiOSAccessibilityEffect());
                    view.SetValue(_AlreadyAttachedProperty, true);
                }
            }
        }

        /// <summary>
        /// The null-forgiving operator relies on the defaultValueCreator, which always supplies a
        /// set when nothing else was stored.
        /// </summary>
        public static HashSet<string> GetSetPropertiesList(BindableObject view)
            => (view.GetValue(_SetPropertiesProperty) as HashSet<string>)!;

        /// <summary>
        /// A flags enum whose members are distinct powers of two, so traits combine with bitwise
        /// OR. For example, Button | Header is 1 + 65536 = 65537. Declaration order does not affect
        /// the values.
        /// </summary>
        [Flags]
        public enum UIAccessibilityTraits
        {
            None = 0,
            Button = 1,
            Link = 2,
            SearchField = 1024,
            Image = 4,
            Selected = 8,
            PlaysSound = 16,
            KeyboardKey = 32,
            StaticText = 64,
            SummaryElement = 128,
            NotEnabled = 256,
            UpdatesFrequently = 512,
            StartsMediaSession = 2048,
            Adjustable = 4096,
            AllowsDirectInteraction = 8192,
            CausesPageTurn = 16384,
            Header = 65536
        }

        /// <summary>
        /// The getters only read and cast; unlike the setters, they record nothing in the set.
        /// </summary>
        public static string GetAccessibilityLabel(BindableObject view)
            => (string)view.GetValue(AccessibilityLabelProperty);

        public static bool GetAccessibilityElementsHidden(BindableObject view)
            => (bool)view.GetValue(AccessibilityElementsHiddenProperty);

        public static UIAccessibilityTraits GetAccessibilityTraits(BindableObject view)
            => (UIAccessibilityTraits)view.GetValue(AccessibilityTraitsProperty);

        public static string GetAccessibilityValue(BindableObject view)
            => (string)view.GetValue(AccessibilityValueProperty);

        public static bool GetShouldGroupAccessibilityChildren(BindableObject view)
            => (bool)view.GetValue(ShouldGroupAccessibilityChildrenProperty);

        public static bool? GetIsAccessibleElement(BindableObject view)
            => (bool?)view.GetValue(IsAccessibleElementProperty);

        public static bool? GetAccessibilityViewIsModal(BindableObject view)
            => (bool?)view.GetValue(AccessibilityViewIsModalProperty);

        /// <summary>
        /// The setters record the name before SetValue on every platform. SetValue raises
        /// propertyChanged only when the value actually changes. Setting a value equal to the
        /// current one, such as false on a fresh AccessibilityElementsHidden, still records the
        /// name but does not reach BindToView, so no effect is added.
        /// </summary>
        public static void SetAccessibilityLabel(BindableObject view, string value)
        {
            GetSetPropertiesList(view).Add(AccessibilityLabelProperty.PropertyName);
            view.SetValue(AccessibilityLabelProperty, value);
        }

        public static void SetAccessibilityElementsHidden(BindableObject view, bool value)
        {
            GetSetPropertiesList(view).Add(AccessibilityElementsHiddenProperty.PropertyName);
            view.SetValue(AccessibilityElementsHiddenProperty, value);
        }

        public static void SetAccessibilityTraits(BindableObject view, UIAccessibilityTraits value)
        {
            GetSetPropertiesList(view).Add(AccessibilityTraitsProperty.PropertyName);
            view.SetValue(AccessibilityTraitsProperty, value);
        }

        public static void SetAccessibilityValue(BindableObject view, string value)
        {
            GetSetPropertiesList(view).Add(AccessibilityValueProperty.PropertyName);
            view.SetValue(AccessibilityValueProperty, value);
        }
        public static void SetShouldGroupAccessibilityChildren(BindableObject view, bool value)
        {
            GetSetPropertiesList(view).Add(ShouldGroupAccessibilityChildrenProperty.PropertyName);
            view.SetValue(ShouldGroupAccessibilityChildrenProperty, value);
        }

        /// <summary>
        /// The parameter is a plain bool, so this setter cannot put the property back to its null
        /// default.
        /// </summary>
        public static void SetIsAccessibleElement(BindableObject view, bool value)
        {
            GetSetPropertiesList(view).Add(IsAccessibleElementProperty.PropertyName);
            view.SetValue(IsAccessibleElementProperty, value);
        }

        public static void SetAccessibilityViewIsModal(BindableObject view, bool value)
        {
            GetSetPropertiesList(view).Add(AccessibilityViewIsModalProperty.PropertyName);
            view.SetValue(AccessibilityViewIsModalProperty, value);
        }

        /// <summary>
        /// Each overload fills either View or Message and leaves the other null. The default delay
        /// of -1 matches the event args' own default.
        /// </summary>
        public static void SendLayoutChangedNotification(BindableObject view, int delay = -1)
            => MessagingCenter.Send(typeof(iOSAccessibility), LayoutChangedMessageName,
                new UIAccessibilityPostNotificationEventArgs { View = view, DelayMilliseconds = delay });

        public static void SendLayoutChangedNotification(string messageToBeRead, int delay = -1)
            => MessagingCenter.Send(typeof(iOSAccessibility), LayoutChangedMessageName,
                new UIAccessibilityPostNotificationEventArgs { Message = messageToBeRead, DelayMilliseconds = delay });

        public static void SendScreenChangedNotification(BindableObject view, int delay = -1)
            => MessagingCenter.Send(typeof(iOSAccessibility), ScreenChangedMessageName,
                new UIAccessibilityPostNotificationEventArgs { View = view, DelayMilliseconds = delay });

        public static void SendScreenChangedNotification(string messageToBeRead, int delay = -1)
            => MessagingCenter.Send(typeof(iOSAccessibility), ScreenChangedMessageName,
                new UIAccessibilityPostNotificationEventArgs { Message = messageToBeRead, DelayMilliseconds = delay });

        public static void SendAnnouncement(string messageToBeRead, int delay = -1)
            => MessagingCenter.Send(typeof(iOSAccessibility), AnnouncementMessageName,
                new UIAccessibilityPostNotificationEventArgs { Message = messageToBeRead, DelayMilliseconds = delay });

        /// <summary>
        /// The platform effect is looked up by the effect identifier passed to the base
        /// constructor. It has no settings of its own; the native side reads the attached
        /// properties from the element.
        /// </summary>
        public class AddiOSAccessibilityEffect : RoutingEffect
        {
            public AddiOSAccessibilityEffect() : base("com.telretec.AddiOSAccessibilityEffect")
            {
            }
        }

        public class UIAccessibilityPostNotificationEventArgs : EventArgs
        {
            public UIAccessibilityPostNotificationEventArgs()
            {
                // This sets -1 so that arguments built without an explicit delay carry the same
                // value as the Send methods' default.
                DelayMilliseconds = -1;
            }

            public BindableObject? View { get; set; }

            public string? Message { get; set; }

            public int DelayMilliseconds { get; set; }
        }
        /// <summary>
        /// Both add branches add an effect only when no AddiOSAccessibilityEffect is present. The
        /// empty-collection test just avoids searching. Removal takes out only the first matching
        /// effect. Neither branch changes _AlreadyAttached, so after a removal here BindToView
        /// treats the view as already attached and does not add the effect back.
        /// </summary>
        private static void AddRemoveEffect(BindableObject bindable, bool add)
        {
            if (!(bindable is View view))
                return;

            if (add)
            {
                if (view.Effects.Count == 0)
                    view.Effects.Add(new AddiOSAccessibilityEffect());
                else
                {
                    var effect = view.Effects.FirstOrDefault(e => e is AddiOSAccessibilityEffect);

                    if (effect == null)
                        view.Effects.Add(new AddiOSAccessibilityEffect());
                }
            }
            else
            {
                var effect = view.Effects.FirstOrDefault(e => e is AddiOSAccessibilityEffect);

                if (effect != null)
                    view.Effects.Remove(effect);
            }
        }
    }
}
