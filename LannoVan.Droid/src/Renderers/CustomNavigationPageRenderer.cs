/*
 * Makes the navigation bar's back button carry the current page's BackButtonTitle as its content
 * description, which screen readers speak. The toolbar is found by scanning the children when an
 * element attaches, and by a ChildViewAdded handler for toolbars or page renderers added later.
 * The description is refreshed when the back button title or the current page changes.
 */
using Android.Content;
using Android.Views;
using AndroidX.AppCompat.Widget;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using LannoVan.Droid.Renderers;

[assembly: ExportRenderer(typeof(NavigationPage), typeof(CustomNavigationPageRenderer))]
namespace LannoVan.Droid.Renderers
{
    public class CustomNavigationPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer
    {
        private Toolbar toolbar;

        public CustomNavigationPageRenderer(Context context) : base(context)
        {
        }

        private void OnChildViewAdded(object sender, ViewGroup.ChildViewAddedEventArgs e)
        {
            if (e.Child is Toolbar)
            {
                toolbar = e.Child as Toolbar;
                // Applied at once so that the new toolbar starts with the current title.
                UpdateToolbarContentDescription();
            }
            else if (e.Child is PageRenderer)
            {
                // A newly added page renderer means the page shown may have changed, so the
                // description is refreshed.
                UpdateToolbarContentDescription();
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Detaching from the old element keeps the handler from being added twice.
                this.ViewGroup.ChildViewAdded -= OnChildViewAdded;
            }

            if (e.NewElement != null)
            {
                this.ViewGroup.ChildViewAdded += OnChildViewAdded;
                // Cleared so that a toolbar from a previous element is not reused; it stays null
                // until one is found, and updates do nothing until then.
                toolbar = null;
                for (int i = 0; i < ChildCount; i++)
                {
                    Android.Views.View v = GetChildAt(i);
                    if (v is Toolbar tb)
                    {
                        toolbar = tb;
                        break;
                    }
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == NavigationPage.BackButtonTitleProperty.PropertyName)
            {
                UpdateToolbarContentDescription();
            }
            else if (e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName)
            {
                UpdateToolbarContentDescription();
            }
        }

        private void UpdateToolbarContentDescription()
        {
            if (toolbar != null)
            {
                var currentPage = Element.CurrentPage;
                var backButtonTitle = NavigationPage.GetBackButtonTitle(currentPage);
                // A page with no back button title leaves the description null.
                toolbar.NavigationContentDescription = backButtonTitle;
            }
        }
    }
}
