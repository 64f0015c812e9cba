/*
 * List cell whose content is defined entirely in its compiled XAML partial.
 */
using System.Collections.Generic;
using LannoVan.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core.Controls.List
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostOfficeViewCell : ViewCell
    {
        public PostOfficeViewCell()
        {
            // Builds that XAML content; without it the cell stays empty.
            InitializeComponent();
        }
    }
}
