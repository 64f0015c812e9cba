/*
 * Picks the view template for each item in a templated list. Items that are TutorialStepModel get
 * one template, built once in the constructor and shared. Any other item, including null, gets a
 * new empty template on each call.
 */
using Xamarin.Forms;

namespace LannoVan.Core.Tutorial
{
    public class TemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate TutorialStepDataTemplate;

        public TemplateSelector()
        {
            this.TutorialStepDataTemplate = new DataTemplate(typeof(TutorialStepDataTemplate));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var model = item as TutorialStepModel;

            if (model != null)
            {
                return this.TutorialStepDataTemplate;
            }

            return new DataTemplate();
        }
    }
}
