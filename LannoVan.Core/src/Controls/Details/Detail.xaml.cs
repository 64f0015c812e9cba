/*
 * Serves as the base for every location detail view, typed by its view model. A subclass must call
 * Initialize after building its XAML, so the heading exists when the accessibility label is
 * attached. When the binding context changes, the view unhooks the old model's gesture recognisers
 * and attaches the new model's to both the heading and the whole view. It then keeps them in step
 * with the collection and gives the model a command that moves screen reader focus to the heading.
 * OpenWebView pushes an in-app page whose navigation is limited to the app's own website domains.
 */
using LannoVan.Core.Helpers;
using LannoVan.Core.ViewModels;
using LannoVan.Core.ViewModels.Details;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core.Controls.Details
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public abstract partial class Detail<T> : StackLayout, IDisposable where T : LocationDetailViewModel
    {
        /// <summary>
        /// This hides the base property with a cast to T, so a context of any other type throws
        /// here.
        /// </summary>
        public new T BindingContext => (T)base.BindingContext;

        protected T lastBindingContext;
        protected AccessibilityChildLabelConcatenator detailHeadingConcatenator;

        protected Detail()
        {
            // The view has not been bound at construction, so this normally stores null, and the
            // first context change then skips the cleanup.
            lastBindingContext = BindingContext;
        }

        protected virtual void Initialize()
        {
            detailHeadingConcatenator = new AccessibilityChildLabelConcatenator(Heading);
        }

        protected override void OnBindingContextChanged()
        {
            // Takes the old context's recognisers off this view, then clears and unhooks them, so
            // they do not stay attached; the Reset that Clear raises is not mirrored.
            if (lastBindingContext != null)
            {
                foreach (IGestureRecognizer c in lastBindingContext.ContentGestureRecognizers)
                    RemoveContentGestureRecognizer(c);
                lastBindingContext.ContentGestureRecognizers.Clear();
                lastBindingContext.ContentGestureRecognizers.CollectionChanged -= ContentGestureRecognizers_CollectionChanged;
            }

            // The base runs before BindingContext is read again, so the value read below is the
            // new context.
            base.OnBindingContextChanged();

            // This is stored even when the new context is null, so the next change has nothing to
            // unhook.
            lastBindingContext = BindingContext;

            if (BindingContext == null)
                return;

            foreach (IGestureRecognizer c in BindingContext.ContentGestureRecognizers)
                AddContentGestureRecognizer(c);
            BindingContext.ContentGestureRecognizers.CollectionChanged += ContentGestureRecognizers_CollectionChanged;
            // Each new context gets its own command bound to this view, so the model can move
            // focus to this view's heading.
            BindingContext.FocusHeadingCommand = new Command(FocusHeading);
        }

        private void FocusHeading()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    // On iOS the notification is raised on the main thread, with the delay
                    // iOSAccessibility provides.
                    MainThread.BeginInvokeOnMainThread(() => {
                        iOSAccessibility.SendScreenChangedNotification(Heading, iOSAccessibility.ReasonableDelayMilliseconds);
                    });

                    break;

                case Device.Android:
                    // The timer callback returns false, so on Android the focus event fires only
                    // once, 100 ms later. Other platforms do nothing.
                    Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                    {
                        AndroidAccessibility.SendFocusEvent(Heading);
                        return false;
                    });
                    break;
            }
        }

        protected abstract Layout<View> Heading { get; }

        private void ContentGestureRecognizers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are mirrored. Replace, Move and Reset leave the attached
            // recognisers unchanged.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (IGestureRecognizer addedGesture in e.NewItems)
                        AddContentGestureRecognizer(addedGesture);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (IGestureRecognizer removedGesture in e.OldItems)
                        RemoveContentGestureRecognizer(removedGesture);
                    break;
            }
        }

        private void AddContentGestureRecognizer(IGestureRecognizer gestureRecognizer)
        {
            // Each recogniser is added to both the heading and the whole view, so a tap on either
            // triggers it; Remove takes it off both.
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
            // Clearing the context raises OnBindingContextChanged, which detaches the old model's
            // recognisers and stops listening to its collection.
            base.BindingContext = null;
        }

        protected void Header_Tapped(object sender, EventArgs e)
        {
            BindingContext?.CloseCommand?.Execute(null);
        }

        protected void FavouriteButton_Tapped(object sender, EventArgs e)
        {
            // Nothing runs when there is no context or no command; otherwise the command receives
            // the bound Location.
            BindingContext?.FavouritesButtonClickCommand?.Execute(BindingContext.Location);
        }
        protected void DirectionsButton_Tapped(object sender, EventArgs e)
        {
            BindingContext?.DirectionsButtonClickCommand?.Execute(BindingContext.Location);
        }
        protected void FeedbackButton_Tapped(object sender, EventArgs e)
        {
            BindingContext?.FeedbackButtonClickCommand?.Execute(BindingContext.Location);
        }

        public async Task OpenWebView(Uri url, string titleText)
        {
            WebPage page = new WebPage { Title = titleText, WebView = { Source = url } };

            page.WebView.Navigating += async (navSender, navE) =>
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    WebView wView = (WebView)navSender;
                    UrlWebViewSource source = (UrlWebViewSource)wView.Source;

                    string navigatingToUrl = navE.Url;
                    // At most one trailing slash is stripped, so a URL ending in "/" can still
                    // match the current source URL by substring.
                    if (navigatingToUrl.EndsWith("/"))
                        navigatingToUrl = navigatingToUrl.Remove(navigatingToUrl.Length - 1, 1);

                    // Navigation to any URL contained in the current source URL, such as the page
                    // itself, is left alone.
                    if (!source.Url.Contains(navigatingToUrl))
                    {
                        // A target containing none of the three website domains is cancelled and
                        // not opened at all.
                        if (!navigatingToUrl.Contains(UrlHelper.GetDomain(Constants.LinkConstants.Urls.Website.ProdSite)) &&
                                !navigatingToUrl.Contains(UrlHelper.GetDomain(Constants.LinkConstants.Urls.Website.DevSite)) &&
                                    !navigatingToUrl.Contains(UrlHelper.GetDomain(Constants.LinkConstants.Urls.Website.TestSite)))
                        {
                            navE.Cancel = true;
                        }
                        else
                        {
                            // On the app's own domains, only pages whose URL contains
                            // "cash-at-the-till" or "mobile-application", in any letter case, load
                            // in this view. Every other page is cancelled here and handed to the
                            // system launcher.
                            if (navigatingToUrl.ToLower().Contains("cash-at-the-till") || navigatingToUrl.ToLower().Contains("mobile-application"))
                                return;

                            navE.Cancel = true;
                            if (await Launcher.CanOpenAsync(navigatingToUrl).ConfigureAwait(false))
                                await Launcher.OpenAsync(navigatingToUrl).ConfigureAwait(false);
                        }
                    }
                }).ConfigureAwait(false);
            };

            // The menu is closed and its swipe gesture turned off before the page is pushed.
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
            await App.Current.NavigationPage.PushAsync(page).ConfigureAwait(false);
        }
    }
}
