/*
 * Applies the AndroidAccessibility attached properties of a Forms element to its native view, and
 * is registered as the effect lannoVan.AndroidAccessibility. OnAttached pushes the importance,
 * content description, focusability and a labelled click action, and OnElementPropertyChanged
 * applies again only the property that changed. Each update runs only for properties listed by
 * GetSetPropertiesList, so properties left at their defaults do not overwrite the native view's
 * own values.
 */
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using AndroidX.Core.View.Accessibility;
using LannoVan.Core.Controls;
using LannoVan.Droid.Renderers;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("lannoVan")]
[assembly: ExportEffect(typeof(AddAndroidAccessibilityEffect), nameof(AndroidAccessibility))]

namespace LannoVan.Droid.Renderers
{
    public class AddAndroidAccessibilityEffect : PlatformEffect
    {
        /// <summary>
        /// Control for controls that wrap a native widget, otherwise Container.
        /// </summary>
        Android.Views.View actualElement;
        /// <summary>
        /// The last custom click action added, kept so it can be taken off when the hint changes.
        /// </summary>
        AccessibilityNodeInfoCompat.AccessibilityActionCompat clickAction;
        protected override void OnAttached()
        {
            try
            {
                actualElement = Control ?? Container;
                UpdateImportantForAccessibility();
                UpdateContentDescription();
                UpdateFocusable();
                UpdateClickableAction();
            }
            catch (Exception ex)
            {
                // An exception skips the updates after the failing one for this attach, and it is
                // only logged.
                System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        protected override void OnDetached()
        {
        }

        private bool HasSetProperty(BindableProperty property)
        {
            // Relies on the element's list of the names of properties that were explicitly set.
            var setProperties = AndroidAccessibility.GetSetPropertiesList(Element);
            return setProperties.Contains(property.PropertyName);
        }

        private void UpdateImportantForAccessibility ()
        {
            if (!HasSetProperty(AndroidAccessibility.ImportantForAccessibilityProperty))
                return;
            // The value is cast straight to Android's enum, so it must use Android's numbering.
            actualElement.ImportantForAccessibility = (Android.Views.ImportantForAccessibility)AndroidAccessibility.GetImportantForAccessibility(Element);
        }

        private void UpdateContentDescription()
        {
            if (!HasSetProperty(AndroidAccessibility.ContentDescriptionProperty))
                return;
            actualElement.ContentDescription = AndroidAccessibility.GetContentDescription(Element);
        }

        private void UpdateFocusable()
        {
            if (!HasSetProperty(AndroidAccessibility.FocusableProperty))
                return;
            actualElement.Focusable = AndroidAccessibility.GetFocusable(Element);
        }

        private void UpdateClickableAction()
        {
            if (!HasSetProperty(AndroidAccessibility.ClickableActionProperty))
                return;
            // Obtains the node info for the view; the actions below are edited on it.
            var accessibilityNode = AccessibilityNodeInfoCompat.Obtain(actualElement);
            var hint = AndroidAccessibility.GetClickableAction(Element);

            // If the action is null and we've removed an existing custom action...
            if (hint == null && clickAction != null)
            {
                accessibilityNode.RemoveAction(clickAction);
                return;
            }

            if (hint != null)
            {
                // A blank hint still adds the click action, but with no description.
                var actionDescription = string.IsNullOrWhiteSpace(hint) ? null : hint;

                // We remove the existing click action if there is one.
                if (clickAction != null)
                    accessibilityNode.ActionList.Remove(clickAction);

                // Compatibility library can't remove default actions, so we need to remove manually.
                var existingDefaultAction = accessibilityNode.ActionList.Where(a => a.Id == (int)AccessibilityNodeInfoCompat.AccessibilityActionCompat.ActionClick).FirstOrDefault();
                // Dropping the built-in click action leaves only the labelled one added below.
                if (existingDefaultAction != null)
                    accessibilityNode.ActionList.Remove(existingDefaultAction);

                // Reuses the click action id, with the hint as its label.
                clickAction = new AccessibilityNodeInfoCompat.AccessibilityActionCompat(
                    (int)Android.Views.Accessibility.Action.Click,
                    actionDescription);

                accessibilityNode.AddAction(clickAction);
            }
        }

        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            // Only one of the four is applied again per change; changes to other properties are
            // ignored.
            if (args.PropertyName == AndroidAccessibility.ImportantForAccessibilityProperty.PropertyName)
                UpdateImportantForAccessibility();
            else if (args.PropertyName == AndroidAccessibility.ContentDescriptionProperty.PropertyName)
                UpdateContentDescription();
            else if (args.PropertyName == AndroidAccessibility.FocusableProperty.PropertyName)
                UpdateFocusable();
            else if (args.PropertyName == AndroidAccessibility.ClickableActionProperty.PropertyName)
                UpdateClickableAction();
        }
    }
}
