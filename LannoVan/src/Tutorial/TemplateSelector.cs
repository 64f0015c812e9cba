using Xamarin.Forms;

namespace LannoVan.Tutorial
{
    public class TemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Built once so every step reuses the same template instance.
        /// </summary>
        private readonly DataTemplate TutorialStepDataTemplate;
        public TemplateSelector()
        {
            // Retain instances!
            TutorialStepDataTemplate = new DataTemplate(typeof(TutorialStepDataTemplate));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Return an instance of some derived class of DataTemplate based on
            // the value of the item object, and perhaps properties of the container.

            if (item is TutorialStepModel)
            {
                // All step models share this one template.
                return TutorialStepDataTemplate;
            }

            // Return a default of some sort if no other template was returned previously.
            return new DataTemplate();
        }
    }
}
