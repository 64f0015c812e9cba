/*
 * Rotates the attached view toward a bound angle by the shorter way round. On attach, the behavior
 * copies the view's binding context onto itself and follows later changes, so a binding on
 * Rotation resolves against the view's data. Each new angle starts a 200 ms RotateTo. Changes
 * arriving before attach or after detach are ignored.
 */
using System;
using Xamarin.Forms;

namespace LannoVan.Controls
{
    public class SmoothRotationAnimationBehavior : Behavior<View>
    {
        public static BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(SmoothRotationAnimationBehavior), default(double), BindingMode.OneWay, propertyChanged: RotationChanged);

        private View view;

        public double Rotation
        {
            get { return (double)GetValue(RotationProperty); }
            set { SetValue(RotationProperty, value); }
        }

        static void RotationChanged(BindableObject bindable, object oldValue, object newValue)
        {
            View view = ((SmoothRotationAnimationBehavior)bindable)?.view;
            if (view == null)
                return;

            var newRotation = (double)newValue;
            var diff = view.Rotation - newRotation;
            // When the gap exceeds 180 degrees, the current angle is shifted by 360 first. For
            // example, going from 350 to 10 gives a diff of 340, so the view jumps to -10 and then
            // turns 20 degrees instead of 340.
            if (Math.Abs(diff) > 180)
                view.Rotation += diff > 0 ? -360 : 360;

            view?.RotateTo(newRotation, 200, Easing.BounceIn);
        }

        protected override void OnAttachedTo(View attachingView)
        {
            base.OnAttachedTo(attachingView);
            view = attachingView;

            // The behavior needs the view's context so that a binding on Rotation can resolve.
            BindingContext = view.BindingContext;
            view.BindingContextChanged += View_BindingContextChanged;
        }

        void View_BindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = view.BindingContext;
        }

        protected override void OnDetachingFrom(View detachingView)
        {
            base.OnDetachingFrom(detachingView);
            view.BindingContextChanged -= View_BindingContextChanged;
            BindingContext = null;
            view = null;
        }
    }
}
