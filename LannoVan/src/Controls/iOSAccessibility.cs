/*
 * Carries iOS accessibility settings (label, traits, value, hiding, grouping, modality) on
 * Xamarin.Forms views as attached bindable properties. Setting any of them, through a setter or a
 * binding, runs BindToView. On iOS that method records the property name in a per-view set and
 * adds a routing effect once per view, so the effect can tell explicit values from defaults. The
 * Send methods publish layout-changed, screen-changed and announcement requests through
 * MessagingCenter. Each request carries a UIAccessibilityPostNotificationEventArgs holding a
 * target view or text to read, plus a delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace LannoVan.Controls
{
    public static class iOSAccessibility
    {
        /// <summary>
        /// A 100 ms delay that callers can pass to the Send methods; it is only carried in the
        /// event args, and nothing here waits on it.
        /// </summary>
        public static readonly int ReasonableDelayMilliseconds = 100;

        /// <summary>
        /// Names under which the notifications below are published; receivers must subscribe to
        /// these exact strings.
        /// </summary>
        public static readonly string LayoutChangedMessageName = "UIAccessibilityLayoutChangedNotification";

        public static readonly string ScreenChangedMessageName = "UIAccessibilityScreenChangedNotification";

        public static readonly string AnnouncementMessageName = "UIAccessibilityAnnouncementNotification";

        /// <summary>
        /// Hidden per-view flag set once the effect is attached. It is a separate property from the
        /// Android flag of the same name because attached properties are keyed by their
        /// BindableProperty instance.
        /// </summary>
        public static BindableProperty _AlreadyAttachedProperty =
            BindableProperty.CreateAttached("_AlreadyAttached", typeof(Boolean),
                                            typeof(iOSAccessibility), false);

        /// <summary>
        /// Same flow as the Android counterpart but gated on iOS: it records the property name,
        /// then attaches the effect the first time any of these properties changes on the view.
        /// </summary>
        public static void BindToView(BindableObject obj, object oldValue, object newValue, string propertyName = null)
        {
            if (Device.RuntimePlatform != Device.iOS)
                return;

            if (!string.IsNullOrWhiteSpace(propertyName))
                GetSetPropertiesList(obj).Add(propertyName);

            // A bindable that is not a View becomes null here, and the flag read below throws a
            // NullReferenceException.
            var view = obj as Xamarin.Forms.View;

            var alreadyAttached = (Boolean)view.GetValue(_AlreadyAttachedProperty);

            if (!alreadyAttached)
            {
                view.Effects.Add(new AddiOSAccessibilityEffect());
                view.SetValue(_AlreadyAttachedProperty, true);
            }
        }

        /// <summary>
        /// defaultValueCreator gives each view its own HashSet on first read instead of one set
        /// shared by every view.
        /// </summary>
        internal static BindableProperty _SetPropertiesProperty =
            BindableProperty.CreateAttached("_SetProperties", typeof(HashSet<string>),
                                            typeof(iOSAccessibility), default(HashSet<string>), propertyChanged: null, defaultValueCreator: (a) => { return new HashSet<string>(); });
        public static HashSet<string> GetSetPropertiesList(BindableObject view)
        {
            return view.GetValue(_SetPropertiesProperty) as HashSet<string>;
        }


        /// <summary>
        /// Payload for every notification sent here: the view overloads fill View and the text
        /// overloads fill Message, leaving the other null.
        /// </summary>
        public class UIAccessibilityPostNotificationEventArgs : EventArgs
        {
            public UIAccessibilityPostNotificationEventArgs()
            {
                // -1 matches the default delay parameter of the Send methods, so args built
                // without a delay read the same as a default call.
                DelayMilliseconds = -1;
            }
            public BindableObject View { get; set; }
            public string Message { get; set; }
            public int DelayMilliseconds { get; set; }
        }


        /// <summary>
        /// Each member is a separate bit, so traits combine with |; for example, Button | Header =
        /// 1 + 65536 = 65537. Members are listed out of bit order (SearchField is bit 10), but only
        /// the values matter.
        /// </summary>
        [Flags]
        public enum UIAccessibilityTraits
        {
            None = 0,
            Button = (1 << 0),
            Link = (1 << 1),
            SearchField = (1 << 10),
            Image = (1 << 2),
            Selected = (1 << 3),
            PlaysSound = (1 << 4),
            KeyboardKey = (1 << 5),
            StaticText = (1 << 6),
            SummaryElement = (1 << 7),
            NotEnabled = (1 << 8),
            UpdatesFrequently = (1 << 9),
            StartsMediaSession = (1 << 11),
            Adjustable = (1 << 12),
            AllowsDirectInteraction = (1 << 13),
            CausesPageTurn = (1 << 14),
            Header = (1 << 16)
        }

        public class AddiOSAccessibilityEffect : RoutingEffect
        {

            public AddiOSAccessibilityEffect() : base("com.telretec.AddiOSAccessibilityEffect")
            {
            }
        }

        /// <summary>
        /// The null default means no label is set, and the first non-null value raises the callback
        /// that attaches the effect.
        /// </summary>
        public static BindableProperty AccessibilityLabelProperty =
            BindableProperty.CreateAttached("AccessibilityLabel", typeof(string),
                                            typeof(iOSAccessibility), null,
                                            propertyChanged: (a, b, c) => BindToView(a, b, c, "AccessibilityLabel"));


        public static string GetAccessibilityLabel(BindableObject view)
        {
            return (string)view.GetValue(AccessibilityLabelProperty);
        }
        /// <summary>
        /// The name is recorded before SetValue because a value equal to the current one raises no
        /// callback; setting null on a fresh view still marks the label as set.
        /// </summary>
        public static void SetAccessibilityLabel(BindableObject view, string value)
        {
            GetSetPropertiesList(view).Add(AccessibilityLabelProperty.PropertyName);
            view.SetValue(AccessibilityLabelProperty, value);
        }

        public static BindableProperty AccessibilityElementsHiddenProperty =
            BindableProperty.CreateAttached("AccessibilityElementsHidden", typeof(bool),
                                            typeof(iOSAccessibility), false,
                                            propertyChanged: (a, b, c) => BindToView(a, b, c, "AccessibilityElementsHidden"));

        public static bool GetAccessibilityElementsHidden(BindableObject view)
        {
            return (bool)view.GetValue(AccessibilityElementsHiddenProperty);
        }
        public static void SetAccessibilityElementsHidden(BindableObject view, bool value)
        {
            GetSetPropertiesList(view).Add(AccessibilityElementsHiddenProperty.PropertyName);
            view.SetValue(AccessibilityElementsHiddenProperty, value);
        }

        public static BindableProperty AccessibilityTraitsProperty =
                    BindableProperty.CreateAttached("AccessibilityTraits", typeof(UIAccessibilityTraits),
                                                    typeof(iOSAccessibility), UIAccessibilityTraits.None,
                                                    propertyChanged: (a, b, c) => BindToView(a, b, c, "AccessibilityTraits"));
        //Provides information about how an iOS accessibility element should be treated
        public static UIAccessibilityTraits GetAccessibilityTraits(BindableObject view)
        {
            return (UIAccessibilityTraits)view.GetValue(AccessibilityTraitsProperty);
        }
        public static void SetAccessibilityTraits(BindableObject view, UIAccessibilityTraits value)
        {
            GetSetPropertiesList(view).Add(AccessibilityTraitsProperty.PropertyName);
            view.SetValue(AccessibilityTraitsProperty, value);
        }

        public static BindableProperty AccessibilityValueProperty =
                BindableProperty.CreateAttached("AccessibilityValue", typeof(string),
                                                typeof(iOSAccessibility), null,
                                                propertyChanged: (a, b, c) => BindToView(a, b, c, "AccessibilityValue"));
        //Gives information about the value property of an iOS accessibility element
        public static string GetAccessibilityValue(BindableObject view)
        {
            return (string)view.GetValue(AccessibilityValueProperty);
        }
        public static void SetAccessibilityValue(BindableObject view, string value)
        {
            GetSetPropertiesList(view).Add(AccessibilityValueProperty.PropertyName);
            view.SetValue(AccessibilityValueProperty, value);
        }

        public static BindableProperty ShouldGroupAccessibilityChildrenProperty =
            BindableProperty.CreateAttached("ShouldGroupAccessibilityChildren", typeof(bool),
                                            typeof(iOSAccessibility), false,
                                            propertyChanged: (a, b, c) => BindToView(a, b, c, "ShouldGroupAccessibilityChildren"));
        //Sets whether the children of an element shoould be grouped in UIAccessibility checks
        public static bool GetShouldGroupAccessibilityChildren(BindableObject view)
        {
            return (bool)view.GetValue(ShouldGroupAccessibilityChildrenProperty);
        }
        public static void SetShouldGroupAccessibilityChildren(BindableObject view, bool value)
        {
            GetSetPropertiesList(view).Add(ShouldGroupAccessibilityChildrenProperty.PropertyName);
            view.SetValue(ShouldGroupAccessibilityChildrenProperty, value);
        }

        /// <summary>
        /// Typed bool? with a null default so that "never set" differs from false. The setter takes
        /// a plain bool, so once a value is set it cannot be returned to null through
        /// SetIsAccessibleElement.
        /// </summary>
        public static BindableProperty IsAccessibleElementProperty =
                    BindableProperty.CreateAttached("IsAccessibleElement", typeof(bool?),
                                                    typeof(iOSAccessibility), null,
                                                    propertyChanged: (a, b, c) => BindToView(a, b, c, "IsAccessibleElement"));

        public static bool? GetIsAccessibleElement(BindableObject view)
        {
            return (bool?)view.GetValue(IsAccessibleElementProperty);
        }
        public static void SetIsAccessibleElement(BindableObject view, bool value)
        {
            GetSetPropertiesList(view).Add(IsAccessibleElementProperty.PropertyName);
            view.SetValue(IsAccessibleElementProperty, value);
        }

        /// <summary>
        /// Also nullable with a null default, for the same unset-versus-false distinction; the
        /// setter likewise accepts only true or false.
        /// </summary>
        public static BindableProperty AccessibilityViewIsModalProperty =
                BindableProperty.CreateAttached("AccessibilityViewIsModal", typeof(bool?),
                                                typeof(iOSAccessibility), null,
                                                propertyChanged: (a, b, c) => BindToView(a, b, c, "AccessibilityViewIsModal"));

        public static bool? GetAccessibilityViewIsModal(BindableObject view)
        {
            return (bool?)view.GetValue(AccessibilityViewIsModalProperty);
        }
        public static void SetAccessibilityViewIsModal(BindableObject view, bool value)
        {
            GetSetPropertiesList(view).Add(AccessibilityViewIsModalProperty.PropertyName);
            view.SetValue(AccessibilityViewIsModalProperty, value);
        }

        /// <summary>
        /// The sender is the Type object typeof(iOSAccessibility), so TSender is Type and receivers
        /// subscribe with that sender type, unlike the Android class, which sends the view.
        /// </summary>
        public static void SendLayoutChangedNotification(BindableObject view, int delay = -1)
        {
            MessagingCenter.Send(typeof(iOSAccessibility), LayoutChangedMessageName,
                                 new UIAccessibilityPostNotificationEventArgs { View = view, DelayMilliseconds = delay }
                                );
        }

        /// <summary>
        /// Text overload: View stays null and Message carries what should be read.
        /// </summary>
        public static void SendLayoutChangedNotification(string messageToBeRead, int delay = -1)
        {
            MessagingCenter.Send(typeof(iOSAccessibility), LayoutChangedMessageName,
                                 new UIAccessibilityPostNotificationEventArgs { Message = messageToBeRead, DelayMilliseconds = delay }
                                );
        }

        public static void SendScreenChangedNotification(BindableObject view, int delay = -1)
        {
            MessagingCenter.Send(typeof(iOSAccessibility), ScreenChangedMessageName,
                                 new UIAccessibilityPostNotificationEventArgs { View = view, DelayMilliseconds = delay }
                                );
        }
        public static void SendScreenChangedNotification(string messageToBeRead, int delay = -1)
        {
            MessagingCenter.Send(typeof(iOSAccessibility), ScreenChangedMessageName,
                                 new UIAccessibilityPostNotificationEventArgs { Message = messageToBeRead, DelayMilliseconds = delay }
                                );
        }
        /// <summary>
        /// Announcements carry only text; there is no view overload.
        /// </summary>
        public static void SendAnnouncement(string messageToBeRead, int delay = -1)
        {
            MessagingCenter.Send(typeof(iOSAccessibility), AnnouncementMessageName,
                                 new UIAccessibilityPostNotificationEventArgs { Message = messageToBeRead, DelayMilliseconds = delay }
                                );
        }

        /// <summary>
        /// Adds the effect only if none of its type is present, or removes the first one found, and
        /// ignores non-View bindables. _AlreadyAttached is not updated, so after a removal
        /// BindToView will not add the effect back.
        /// </summary>
        static void AddRemoveEffect(BindableObject bindable, bool add)
        {
            var view = bindable as View;
            if (view == null)
                return;

            if (add)
            {
                if (view.Effects.Count == 0)
                    view.Effects.Add(new AddiOSAccessibilityEffect());
                else if (view.Effects.FirstOrDefault(e => e is AddiOSAccessibilityEffect) == null)
                    view.Effects.Add(new AddiOSAccessibilityEffect());
            }
            else
            {

                var existing = view.Effects.FirstOrDefault(e => e is AddiOSAccessibilityEffect);
                if (existing != null)
                    view.Effects.Remove(existing);
            }

        }
    }
}
