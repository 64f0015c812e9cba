// Stand-in for Xamarin.Forms.Platform.Android's platform and activity: the app's page tree gets a
// renderer per element, is laid out on a 360x640 screen, is told when pages appear and go, and
// holds alerts and action sheets open until the host answers them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class Platform
    {
        /// <summary>
        /// The screen is fixed at 360x640 units, drawn at two pixels per unit in LayoutRoot,
        /// whereas Xamarin.Forms uses the activity's actual size and density.
        /// </summary>
        public static readonly Rectangle ScreenBounds = new Rectangle(0, 0, 360, 640);

        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        // MessagingCenter holds its subscribers weakly.
        static readonly object alertSubscriber = new object();
        static readonly List<object> openDialogs = new List<object>();

        readonly Context context;
        readonly Application application;
        readonly HashSet<NavigationPage> navigationPages = new HashSet<NavigationPage>();

        internal Platform(Context context, Application application)
        {
            this.context = context;
            this.application = application;
            Current = this;

            // No native dialog is shown: alerts and action sheets wait in openDialogs until
            // AnswerDialog answers them, whereas Xamarin.Forms shows an Android dialog that the
            // user answers.
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, args) => Open(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(alertSubscriber, Page.ActionSheetSignalName, (page, args) => Open(args));

            application.DescendantAdded += (s, e) => Realize(e.Element);
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    ShowMainPage();
                }
            };
            ShowMainPage();
        }

        public static Platform Current { get; private set; }

        /// <summary>The open alert (AlertArguments) or action sheet (ActionSheetArguments) on top, if any.</summary>
        public static object OpenDialog
        {
            get { lock (openDialogs) return openDialogs.FirstOrDefault(); }
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            element != null && renderers.TryGetValue(element, out var renderer) ? renderer : null;

        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context)
                ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        /// <summary>Answers the open dialog with the button showing that text; false when it has none.</summary>
        public static bool AnswerDialog(string buttonText)
        {
            object dialog;
            lock (openDialogs) dialog = openDialogs.FirstOrDefault();
            switch (dialog)
            {
                case AlertArguments alert when buttonText == alert.Accept || buttonText == alert.Cancel:
                    Close(dialog);
                    alert.SetResult(buttonText == alert.Accept && alert.Accept != null);
                    return true;
                case ActionSheetArguments sheet when sheet.Buttons.Contains(buttonText) || buttonText == sheet.Cancel || buttonText == sheet.Destruction:
                    Close(dialog);
                    sheet.SetResult(buttonText);
                    return true;
                default:
                    return false;
            }
        }

        static void Open(object dialog)
        {
            lock (openDialogs) openDialogs.Add(dialog);
        }

        static void Close(object dialog)
        {
            lock (openDialogs) openDialogs.Remove(dialog);
        }

        /// <summary>Android's back button: the app's pages first.</summary>
        public bool SendBackButtonPressed()
        {
            // While a dialog is open, back is consumed and the dialog stays open with no result,
            // whereas back dismisses a native Android dialog.
            if (OpenDialog != null)
            {
                return true;
            }
            return application.MainPage?.SendBackButtonPressed() ?? false;
        }

        void ShowMainPage()
        {
            var page = application.MainPage;
            if (page == null)
            {
                return;
            }
            Realize(page);
            LayoutRoot();
            ((IPageController)page).SendAppearing();
            // A flyout page shows its detail, and its flyout while that is open.
            if (page is FlyoutPage flyoutPage)
            {
                ((IPageController)flyoutPage.Detail).SendAppearing();
                if (flyoutPage.IsPresented)
                {
                    ((IPageController)flyoutPage.Flyout).SendAppearing();
                }
            }
        }

        /// <summary>Lays out the page tree on the screen, and each renderer's view with it.</summary>
        public void LayoutRoot()
        {
            var page = application.MainPage;
            if (page == null)
            {
                return;
            }
            if (page is FlyoutPage flyoutPage)
            {
                var controller = (IFlyoutPageController)flyoutPage;
                controller.FlyoutBounds = new Rectangle(0, 0, ScreenBounds.Width * 0.8, ScreenBounds.Height);
                controller.DetailBounds = ScreenBounds;
            }
            page.Layout(ScreenBounds);
            foreach (var element in Enumerable.Prepend(page.Descendants().OfType<VisualElement>(), page))
            {
                var renderer = GetRenderer(element);
                var bounds = element.Bounds;
                renderer?.View.Layout((int)(bounds.X * 2), (int)(bounds.Y * 2), (int)(bounds.Right * 2), (int)(bounds.Bottom * 2));
            }
        }

        /// <summary>Gives the element and everything under it a renderer, once.</summary>
        void Realize(Element root)
        {
            foreach (var element in Enumerable.Prepend(root.Descendants(), root))
            {
                if (element is NavigationPage navigationPage && navigationPages.Add(navigationPage))
                {
                    Follow(navigationPage);
                }
                if (element is FlyoutPage flyoutPage && GetRenderer(flyoutPage) == null)
                {
                    // The flyout appears when the drawer opens and disappears when it closes.
                    flyoutPage.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == FlyoutPage.IsPresentedProperty.PropertyName && flyoutPage.Flyout != null)
                        {
                            if (flyoutPage.IsPresented)
                            {
                                ((IPageController)flyoutPage.Flyout).SendAppearing();
                            }
                            else
                            {
                                ((IPageController)flyoutPage.Flyout).SendDisappearing();
                            }
                        }
                    };
                    // Back closes an open flyout, as Android's drawer does.
                    ((IFlyoutPageController)flyoutPage).BackButtonPressed += (s, e) =>
                    {
                        if (flyoutPage.IsPresented)
                        {
                            flyoutPage.IsPresented = false;
                            e.Handled = true;
                        }
                    };
                }
                if (element is VisualElement visualElement && GetRenderer(visualElement) == null)
                {
                    visualElement.IsPlatformEnabled = true;
                    renderers.Add(visualElement, CreateRendererWithContext(visualElement, context));
                }
            }
        }

        /// <summary>Shows pushed and popped pages: the page going is told it disappears, the page coming that it appears.</summary>
        void Follow(NavigationPage navigationPage)
        {
            var controller = (INavigationPageController)navigationPage;
            controller.PushRequested += (s, e) =>
            {
                var previous = controller.Pages.Reverse().Skip(1).FirstOrDefault();
                Realize(e.Page);
                LayoutRoot();
                if (previous != null)
                {
                    ((IPageController)previous).SendDisappearing();
                }
                ((IPageController)e.Page).SendAppearing();
                // Push, pop and pop-to-root each complete at once with no transition, whereas the
                // real renderer animates them when asked to.
                e.Task = Task.FromResult(true);
            };
            controller.PopRequested += (s, e) =>
            {
                var next = controller.Pages.Reverse().Skip(1).FirstOrDefault();
                ((IPageController)e.Page).SendDisappearing();
                if (next != null)
                {
                    ((IPageController)next).SendAppearing();
                }
                e.Task = Task.FromResult(true);
            };
            controller.PopToRootRequested += (s, e) =>
            {
                ((IPageController)navigationPage.CurrentPage).SendDisappearing();
                ((IPageController)navigationPage.RootPage).SendAppearing();
                e.Task = Task.FromResult(true);
            };
        }
    }

    public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        Application application;
        Platform platform;
        bool started;
        bool paused;

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            platform = new Platform(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
            {
                started = true;
                application?.SendStart();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused)
            {
                paused = false;
                application?.SendResume();
            }
        }

        public override void OnBackPressed()
        {
            if (platform?.SendBackButtonPressed() == true)
            {
                return;
            }
            base.OnBackPressed();
        }
    }

    /// <summary>Shows the carousel's current item, built from its item template.</summary>
    public class CarouselViewRenderer : VisualElementRenderer<CarouselView>
    {
        View shown;

        public CarouselViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CarouselView> e)
        {
            base.OnElementChanged(e);
            ShowCurrentItem();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == CarouselView.PositionProperty.PropertyName || e.PropertyName == ItemsView.ItemsSourceProperty.PropertyName)
            {
                ShowCurrentItem();
            }
        }

        void ShowCurrentItem()
        {
            var carousel = Element;
            var item = carousel?.ItemsSource?.Cast<object>().ElementAtOrDefault(carousel.Position);
            if (shown != null)
            {
                carousel.RemoveLogicalChild(shown);
                shown = null;
            }
            if (item == null || carousel.ItemTemplate == null)
            {
                return;
            }
            var template = carousel.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, carousel) : carousel.ItemTemplate;
            // Only the item at Position is built, as a logical child with no native view, whereas
            // the real renderer shows the items in a scrolling native list.
            shown = (View)template.CreateContent();
            shown.BindingContext = item;
            carousel.AddLogicalChild(shown);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Loads each page the web view is sent to: says it is navigating there and, unless the app
    /// cancels, that it arrived. The page itself is not fetched.
    /// </summary>
    public class WebViewRenderer : VisualElementRenderer<WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
            {
                Load();
            }
        }

        /// <summary>The page a followed link leads to, already let through by the app.</summary>
        string followed;

        /// <summary>A link on the page: the web view goes there unless the app cancels it.</summary>
        public void FollowLink(string url)
        {
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, Element.Source, url);
            ((IWebViewController)Element).SendNavigating(navigating);
            if (!navigating.Cancel)
            {
                followed = url;
                Element.Source = url;
            }
        }

        void Load()
        {
            var webView = Element;
            if (!(webView?.Source is UrlWebViewSource source) || string.IsNullOrEmpty(source.Url))
            {
                return;
            }
            var controller = (IWebViewController)webView;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, source.Url);
            if (source.Url != followed)
            {
                controller.SendNavigating(navigating);
            }
            followed = null;
            if (!navigating.Cancel)
            {
                controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, source.Url, WebNavigationResult.Success));
            }
        }
    }
}
