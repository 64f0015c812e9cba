/*
 * A behavior that turns the rotation of the view it is attached to toward a bound angle along the
 * shorter way round, with a 200 ms animation. It copies the view's BindingContext onto itself so
 * that bindings on Rotation resolve against the view's data. It also follows later changes of that
 * context until it is detached.
 */
using System;
using Xamarin.Forms;

namespace LannoVan.Core.Controls
{
    public class SmoothRotationAnimationBehavior : Behavior<View>
    {
        private View? view;

        public static BindableProperty RotationProperty =
            BindableProperty.Create("Rotation", typeof(double), typeof(SmoothRotationAnimationBehavior), default(double), propertyChanged: RotationChanged);
        public double Rotation
        {
            get => (double)GetValue(RotationProperty);
            set => SetValue(RotationProperty, value);
        }

        private static void RotationChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not SmoothRotationAnimationBehavior behavior)
                return;
            if (behavior.view is not View view)
                return;
            var newRotation = (double)newValue;
            // The shorter path comes from the difference between the current and target angles.
            // For example, the view is at 350 and the target is 10. The difference is 340, which
            // is above 180 and positive, so the view first jumps to -10 and then animates 20
            // degrees to 10 instead of 340 backwards.
            var deltaRotation = view.Rotation - newRotation;
            if (Math.Abs(deltaRotation) > 180)
                view.Rotation += deltaRotation > 0 ? -360 : 360;
            view?.RotateTo(newRotation, 200, Easing.BounceIn);
        }
        protected override void OnAttachedTo(View attachingView)
        {
            base.OnAttachedTo(attachingView);
            view = attachingView;
            // Bindings set on the behavior need a context. Without this they would not see the
            // view model the view is bound to.
            BindingContext = view.BindingContext;
            view.BindingContextChanged += View_BindingContextChanged;
        }
        private void View_BindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = view.BindingContext;
        }
        protected override void OnDetachingFrom(View detachingView)
        {
            base.OnDetachingFrom(detachingView);
            // Unsubscribing before clearing view keeps the event from holding the behavior alive.
            // The handler would otherwise read a null view.
            view.BindingContextChanged -= View_BindingContextChanged;
            BindingContext = null;
            view = null;
        }
    }
}
