/*
 * Attaches Android accessibility settings to Xamarin.Forms views as attached bindable properties.
 * Setting one, through a setter or a binding, runs BindToView. On Android that method records the
 * property name in a per-view set and adds a routing effect once per view, so GetSetPropertiesList
 * can tell explicit values from defaults. Focus and announcement requests go out through
 * MessagingCenter under fixed message names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace LannoVan.Controls
{
    public static class AndroidAccessibility
    {
        public static readonly string FocusMessageName = "AndroidAcessibilityEventTypeViewFocused";
        public static readonly string AnnouncementMessageName = "AndroidAccessibilityEventTypeAnnouncement";

        /// <summary>
        /// Hidden per-view flag that BindToView sets after attaching the effect, so setting several
        /// properties on one view adds the effect only once.
        /// </summary>
        public static BindableProperty _AlreadyAttachedProperty =
      BindableProperty.CreateAttached("_AlreadyAttached", typeof(Boolean),
                                       typeof(AndroidAccessibility), false);
        /// <summary>
        /// Runs from every property-changed callback below, with that property's name. On other
        /// platforms it returns at once, so no effect is attached there. obj is cast with as, so a
        /// bindable that is not a View fails with a NullReferenceException when the flag is read.
        /// </summary>
        public static void BindToView(BindableObject obj, object oldValue, object newValue, string propertyName = null)
        {
            if (Device.RuntimePlatform != Device.Android)
                return;

            if (!string.IsNullOrWhiteSpace(propertyName))
                GetSetPropertiesList(obj).Add(propertyName);

            var view = obj as Xamarin.Forms.View;

            var alreadyAttached = (Boolean)view.GetValue(_AlreadyAttachedProperty);

            if (!alreadyAttached)
            {
                view.Effects.Add(new AddAndroidAccessibilityEffect());
                view.SetValue(_AlreadyAttachedProperty, true);
            }
        }

        /// <summary>
        /// defaultValueCreator builds a fresh HashSet the first time each view reads it, so every
        /// view gets its own set; a plain default value would be one instance shared by all views.
        /// </summary>
        internal static BindableProperty _SetPropertiesProperty =
            BindableProperty.CreateAttached("_SetProperties", typeof(HashSet<string>), typeof(AndroidAccessibility), default(HashSet<string>), defaultValueCreator: (a) => { return new HashSet<string>(); });
        public static HashSet<string> GetSetPropertiesList(BindableObject view)
        {
            return view.GetValue(_SetPropertiesProperty) as HashSet<string>;
        }


        /// <summary>
        /// Resolved at runtime from its group-qualified name, which must match the name the
        /// platform effect is registered under, or no effect is applied.
        /// </summary>
        public class AddAndroidAccessibilityEffect : RoutingEffect
        {

            public AddAndroidAccessibilityEffect() : base("com.telretec.AddAndroidAccessibilityEffect")
            {
            }
        }

        public static BindableProperty ContentDescriptionProperty =
            BindableProperty.CreateAttached("ContentDescription", typeof(string),
                                            typeof(AndroidAccessibility), null,
                                            propertyChanged: (a, b, c) => BindToView(a, b, c, "ContentDescription"));

        public static string GetContentDescription(BindableObject view)
        {
            return view.GetValue(ContentDescriptionProperty) as string;
        }
        /// <summary>
        /// The name is recorded before SetValue because setting a value equal to the current one
        /// raises no property-changed callback; for example, setting null on a fresh view still
        /// marks ContentDescription as set.
        /// </summary>
        public static void SetContentDescription(BindableObject view, string value)
        {
            GetSetPropertiesList(view).Add(ContentDescriptionProperty.PropertyName);
            view.SetValue(ContentDescriptionProperty, value);
        }

        /// <summary>
        /// Defaults to true, so a view that never sets it still reads as focusable; only the
        /// set-properties list tells an explicit true from the default.
        /// </summary>
        public static BindableProperty FocusableProperty =
            BindableProperty.CreateAttached("Focusable", typeof(bool),
                                            typeof(AndroidAccessibility), true,
                                            propertyChanged: (a, b, c) => BindToView(a, b, c, "Focusable"));

        public static bool GetFocusable(BindableObject view)
        {
            return (bool)view.GetValue(FocusableProperty);
        }
        public static void SetFocusable(BindableObject view, bool value)
        {
            GetSetPropertiesList(view).Add(FocusableProperty.PropertyName);
            view.SetValue(FocusableProperty, value);
        }

        public static BindableProperty ImportantForAccessibilityProperty =
                    BindableProperty.CreateAttached("ImportantForAccessibility", typeof(ImportantForAccessibility),
                                                    typeof(AndroidAccessibility), ImportantForAccessibility.Auto,
                                                    propertyChanged: (a, b, c) => BindToView(a, b, c, "ImportantForAccessibility"));

        public static ImportantForAccessibility GetImportantForAccessibility(BindableObject view)
        {
            return (ImportantForAccessibility)view.GetValue(ImportantForAccessibilityProperty);
        }
        public static void SetImportantForAccessibility(BindableObject view, ImportantForAccessibility value)
        {
            GetSetPropertiesList(view).Add(ImportantForAccessibilityProperty.PropertyName);
            view.SetValue(ImportantForAccessibilityProperty, value);
        }

        public static BindableProperty ClickableActionProperty =
                    BindableProperty.CreateAttached("ClickableAction", typeof(string),
                                                    typeof(AndroidAccessibility), "",
                                                    propertyChanged: (a, b, c) => BindToView(a, b, c, "ClickableAction"));

        public static string GetClickableAction(BindableObject view)
        {
            return (string)view.GetValue(ClickableActionProperty);
        }
        /// <summary>
        /// With the default empty message the value equals the property default, so no callback
        /// fires and no effect is attached, but the name is still recorded as set.
        /// </summary>
        public static void SetClickableAction(BindableObject view, string message = "")
        {
            GetSetPropertiesList(view).Add(ClickableActionProperty.PropertyName);
            view.SetValue(ClickableActionProperty, message);
        }


        /// <summary>
        /// TSender is inferred as BindableObject, so receivers must subscribe with that sender type
        /// to get the message.
        /// </summary>
        public static void SendFocusEvent(BindableObject view)
        {
            MessagingCenter.Send(view, FocusMessageName);
        }
        /// <summary>
        /// Uses the Send overload that takes a string argument, so receivers subscribe with both a
        /// sender type and an argument type to read the text.
        /// </summary>
        public static void SendAnnouncementEvent(BindableObject view, string message)
        {
            MessagingCenter.Send(view, AnnouncementMessageName, message);
        }
        /// <summary>
        /// Adds the effect only when none of its type is present, or removes the first one found,
        /// and ignores non-View bindables. It does not touch _AlreadyAttached, so after a removal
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
                    view.Effects.Add(new AddAndroidAccessibilityEffect());
                else if (view.Effects.FirstOrDefault(e => e is AddAndroidAccessibilityEffect) == null)
                    view.Effects.Add(new AddAndroidAccessibilityEffect());
            }
            else
            {

                var existing = view.Effects.FirstOrDefault(e => e is AddAndroidAccessibilityEffect);
                if (existing != null)
                    view.Effects.Remove(existing);
            }

        }
    }



}
