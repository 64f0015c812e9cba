/*
 * Base view for a location detail panel that copies its view model's content gesture recognizers
 * onto itself and its heading. It also lets the view model move accessibility focus to that
 * heading. Each binding context change first detaches everything from the previous view model,
 * then attaches to the new one and follows later additions and removals. Dispose clears the
 * context, which runs the same detach path. The tap handlers pass the view model's location to its
 * commands.
 */
using LannoVan.ViewModels.Details;
using System;
using System.Collections.Specialized;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Controls.Details
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public abstract class Detail<T> : StackLayout, IDisposable
        where T : LocationDetailViewModel
    {
        protected T lastBindingContext;
        protected AccessibilityChildLabelConcatenator detailHeadingConcatenator;
        protected abstract Layout<View> Heading { get; }
        /// <summary>
        /// This is a direct cast, so a context of any other type throws InvalidCastException when
        /// read here.
        /// </summary>
        public new T BindingContext => (T)base.BindingContext;

        protected Detail()
        {
            // Holds whatever context exists at construction, so the first change has a previous
            // model to detach from.
            lastBindingContext = BindingContext;
        }

        protected virtual void Initialize()
        {
            detailHeadingConcatenator = new AccessibilityChildLabelConcatenator(Heading);
        }

        protected override void OnBindingContextChanged()
        {
            // The old context's recognizers are removed from this view, then cleared and
            // unsubscribed; the Reset that Clear raises is not mirrored by the handler.
            if (lastBindingContext != null)
            {
                foreach (var gestureRecognizer in lastBindingContext.ContentGestureRecognizers)
                {
                    RemoveContentGestureRecognizer(gestureRecognizer);
                }
                // Clearing empties the old view model's own collection, so if that model is bound
                // again its recognizers must be added again.
                lastBindingContext.ContentGestureRecognizers.Clear();
                lastBindingContext.ContentGestureRecognizers.CollectionChanged -= ContentGestureRecognizers_CollectionChanged;
            }
            base.OnBindingContextChanged();
            lastBindingContext = BindingContext;
            // Dispose sets the context to null, which leaves nothing to attach.
            if (BindingContext == null)
            {
                return;
            }
            foreach (var gestureRecognizer in BindingContext.ContentGestureRecognizers)
            {
                AddContentGestureRecognizer(gestureRecognizer);
            }
            BindingContext.ContentGestureRecognizers.CollectionChanged += ContentGestureRecognizers_CollectionChanged;
            // The command is replaced on each new context, so it focuses the heading of whichever
            // view bound this model most recently.
            BindingContext.FocusHeadingCommand = new Command(FocusHeading);
        }

        private void FocusHeading()
        {
            // On iOS, a screen-changed notification for the heading is posted on the main thread
            // with a delay constant. On Android, a 100 ms timer runs once because the callback
            // returns false. Other platforms do nothing.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        iOSAccessibility.SendScreenChangedNotification(Heading, iOSAccessibility.ReasonableDelayMilliseconds);
                    });
                    break;
                case Device.Android:
                    Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                    {
                        AndroidAccessibility.SendFocusEvent(Heading);
                        return false;
                    });
                    break;
            }
            return;
        }

        private void ContentGestureRecognizers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are copied; Replace, Move and Reset leave the view's recognizers
            // unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (IGestureRecognizer item in e.NewItems)
                    {
                        AddContentGestureRecognizer(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (IGestureRecognizer item in e.OldItems)
                    {
                        RemoveContentGestureRecognizer(item);
                    }
                    break;
            }
        }

        private void AddContentGestureRecognizer(IGestureRecognizer gestureRecognizer)
        {
            // Each recognizer goes on both the heading and the whole panel, so either surface
            // responds, and removal must undo both.
            Heading.GestureRecognizers.Add(gestureRecognizer);
            GestureRecognizers.Add(gestureRecognizer);
        }

        private void RemoveContentGestureRecognizer(IGestureRecognizer gestureRecognizer)
        {
            Heading.GestureRecognizers.Remove(gestureRecognizer);
            GestureRecognizers.Remove(gestureRecognizer);
        }

        public void Dispose()
        {
            // Setting the base context to null triggers OnBindingContextChanged, which detaches
            // and clears the old model; the typed property has no setter.
            base.BindingContext = null;
        }

        protected void Header_Tapped(object sender, EventArgs e)
        {
            // The context is null after Dispose or before binding, and the tap then does nothing.
            if (BindingContext is null)
            {
                return;
            }
            BindingContext.CloseCommand?.Execute(null);
        }

        protected void FavouriteButton_Tapped(object sender, EventArgs e)
        {
            if (BindingContext is null)
            {
                return;
            }
            // Each button uses the same pattern: the current model's Location is the command
            // parameter, and a missing command is skipped.
            BindingContext.FavouritesButtonClickCommand?.Execute(BindingContext.Location);
        }

        protected void DirectionsButton_Tapped(object sender, EventArgs e)
        {
            if (BindingContext is null)
            {
                return;
            }
            BindingContext.DirectionsButtonClickCommand?.Execute(BindingContext.Location);
        }

        protected void FeedbackButton_Tapped(object sender, EventArgs e)
        {
            if (BindingContext is null)
            {
                return;
            }
            BindingContext.FeedbackButtonClickCommand?.Execute(BindingContext.Location);
        }
    }
}
