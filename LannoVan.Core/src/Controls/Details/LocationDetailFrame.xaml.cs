/*
 * Shows a location's details inside a Frame by turning the bound view model into a view. Setting
 * LocationDetailViewModel picks a template through DetailTemplateSelector, builds it, binds it to
 * that view model and makes it the frame's Content. DetailTemplateSelector must be set before the
 * view model, since rendering reads it.
 */
using LannoVan.Core.ViewModels.Details;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core.Controls.Details
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationDetailFrame: Frame
    {

        /// <summary>
        /// Holds the selector that RenderContent asks for a template; changing it alone does not
        /// re-render.
        /// </summary>
        public static readonly BindableProperty DetailTemplateSelectorProperty = BindableProperty.Create(nameof(DetailTemplateSelector), typeof(DataTemplateSelector), typeof(LocationDetailFrame));
        
        /// <summary>
        /// The change callback rebuilds the content each time a different view model is assigned.
        /// </summary>
        public static readonly BindableProperty LocationDetailViewModelProperty = BindableProperty.Create(nameof(LocationDetailViewModel), typeof(LocationDetailViewModel), typeof(LocationDetailFrame), propertyChanged: LocationDetailViewModelChanged);

        public DataTemplateSelector DetailTemplateSelector
        {
            get
            {
                return (DataTemplateSelector)GetValue(DetailTemplateSelectorProperty);   
            }
            set
            {
                SetValue(DetailTemplateSelectorProperty, value);
            }
        }
        
        /// <summary>
        /// Details ViewModel
        /// </summary>
        public LocationDetailViewModel LocationDetailViewModel
        {
            get
            {
                return (LocationDetailViewModel)GetValue(LocationDetailViewModelProperty);
            }
            set
            {
                SetValue(LocationDetailViewModelProperty, value);
            }
        }
        
        /// <summary>
        /// Update the Content when the ViewModel has been set
        /// </summary>
        private static void LocationDetailViewModelChanged(BindableObject @object, object oldValue, object newValue)
        {
            var control = (LocationDetailFrame)@object;
            control.RenderContent();
        }

        /// <summary>
        /// Ask LocationDetailViewModel to get the DetailTemplate to display
        /// </summary>
        private void RenderContent()
        {
            // The container is passed as null, so the selector must choose from the view model
            // alone; the template's content must be a View for the cast to succeed.
            var view = (View)DetailTemplateSelector.SelectTemplate(LocationDetailViewModel, null).CreateContent();
            // The new view binds to the same view model that chose its template.
            view.BindingContext = LocationDetailViewModel;
            Content = view;
        }


        public LocationDetailFrame()
        {
            InitializeComponent();
        }
    }
}
