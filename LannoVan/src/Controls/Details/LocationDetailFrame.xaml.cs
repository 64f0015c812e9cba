/*
 * A frame that rebuilds its content whenever its detail view model property changes. It creates a
 * view from the template the selector picks for that model and binds the new view to the model.
 */
using LannoVan.ViewModels.Details;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Controls.Details
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationDetailFrame : Frame
    {
        /// <summary>
        /// This property has no change callback, so swapping the selector alone does not re-render;
        /// the new selector takes effect on the next view model change.
        /// </summary>
        public static readonly BindableProperty DetailTemplateSelectorProperty =
            BindableProperty.Create("DetailTemplateSelector", typeof(DataTemplateSelector), typeof(LocationDetailFrame), null, BindingMode.OneWay);
        public DataTemplateSelector DetailTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(DetailTemplateSelectorProperty); }
            set { SetValue(DetailTemplateSelectorProperty, value); }
        }

        public static readonly BindableProperty LocationDetailViewModelProperty =
            BindableProperty.Create(nameof(LocationDetailViewModel), typeof(LocationDetailViewModel), typeof(LocationDetailFrame), propertyChanged: LocationDetailViewModelChanged);
        public LocationDetailViewModel LocationDetailViewModel
        {
            get { return (LocationDetailViewModel)GetValue(LocationDetailViewModelProperty); }
            set { SetValue(LocationDetailViewModelProperty, value); }
        }

        private static void LocationDetailViewModelChanged(BindableObject @object, object oldValue, object newValue)
        {
            ((LocationDetailFrame)@object).RenderContent();
        }

        private void RenderContent()
        {
            // The selector must already be set when the view model changes, or this call throws. A
            // null container is passed, and the cast throws if the template's content is not a
            // View.
            View result = (View)DetailTemplateSelector.SelectTemplate(LocationDetailViewModel, null).CreateContent();
            result.BindingContext = LocationDetailViewModel;
            // On each change the previous content is replaced rather than reused.
            Content = result;
        }
        
        public LocationDetailFrame()
        {
            this.InitializeComponent();
        }
    }
}
