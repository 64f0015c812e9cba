using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core.Tutorial
{
    /// <summary>
    /// Shows one tutorial step, and raises Skipped or Finished on it from its buttons.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialStepDataTemplate : StackLayout
    {
        public TutorialStepDataTemplate()
        {
            InitializeComponent();
        }

        void Skip_Clicked(object sender, EventArgs e) => (BindingContext as TutorialStepModelBase)?.CallSkipped(sender, e);

        void Finish_Clicked(object sender, EventArgs e) => (BindingContext as TutorialStepModelBase)?.CallFinished(sender, e);
    }
}
