/*
 * Builds the sidebar's search-options panel as one vertical stack of switches and labels. Every
 * binding names the page itself as its source, so paths resolve against the page's own properties
 * and not its BindingContext. Most paths pass through AdvancedSearchViewModel, while visibility
 * and text bindings read page-level properties.
 */
using Xamarin.Forms;

namespace LannoVan.Core
{
    public partial class SidebarPage : ContentPage
    {
        /// <summary>
        /// Each call builds a new, independent set of controls and bindings, so call it once per
        /// page to avoid duplicate controls.
        /// </summary>
        private View CreateSearchOptions()
        {
            var atmSwitch = new Switch();
            // Switch.IsToggled binds two-way by default, so flipping the switch writes straight
            // back to the view model's flag.
            atmSwitch.SetBinding(Switch.IsToggledProperty, new Binding("AdvancedSearchViewModel.IncludeAtms", source: this));

            var postOfficeSwitch = new Switch();
            // IsEnabled and IsToggled are bound to separate flags, so the view model can lock a
            // switch while its value still shows.
            postOfficeSwitch.SetBinding(IsEnabledProperty, new Binding("AdvancedSearchViewModel.PostOfficeSwitchEnabled", source: this));
            postOfficeSwitch.SetBinding(Switch.IsToggledProperty, new Binding("AdvancedSearchViewModel.IncludePostOffices", source: this));

            var cashLabel = new Label();
            cashLabel.SetBinding(Label.TextProperty, new Binding("CashText", source: this));

            var cashbackAtTheTillSwitch = new Switch();
            cashbackAtTheTillSwitch.SetBinding(IsEnabledProperty, new Binding("AdvancedSearchViewModel.CashbackAtTheTillSwitchEnabled", source: this));
            cashbackAtTheTillSwitch.SetBinding(Switch.IsToggledProperty, new Binding("AdvancedSearchViewModel.IncludeCashbackAtTheTill", source: this));

            // Visibility is bound on the row rather than the switch, so hiding the row hides
            // everything it holds.
            var bankingHubsRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            bankingHubsRow.SetBinding(IsVisibleProperty, new Binding("IsBankingHubsVisible", source: this));
            var bankingHubsSwitch = new Switch();
            bankingHubsSwitch.SetBinding(IsEnabledProperty, new Binding("AdvancedSearchViewModel.BankingHubsSwitchEnabled", source: this));
            bankingHubsSwitch.SetBinding(Switch.IsToggledProperty, new Binding("AdvancedSearchViewModel.IncludeBankingHubs", source: this));
            bankingHubsRow.Children.Add(bankingHubsSwitch);

            var jalmelioRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            jalmelioRow.SetBinding(IsVisibleProperty, new Binding("IsJalmelioVisible", source: this));
            // This switch has no IsEnabled binding, so it stays enabled whenever its row is
            // visible.
            var jalmelioSwitch = new Switch();
            jalmelioSwitch.SetBinding(Switch.IsToggledProperty, new Binding("AdvancedSearchViewModel.IncludeJalmelioCashbackPoint", source: this));
            jalmelioRow.Children.Add(jalmelioSwitch);

            var institutionLabel = new Label();
            institutionLabel.SetBinding(Label.TextProperty, new Binding("InstitutionSubtext", source: this));

            var testHeader = new Label();
            // The header and content share one flag, so they always appear and disappear together.
            testHeader.SetBinding(IsVisibleProperty, new Binding("ShowTestElements", source: this));
            var testContent = new StackLayout();
            testContent.SetBinding(IsVisibleProperty, new Binding("ShowTestElements", source: this));

            var versionHeader = new Label();
            versionHeader.SetBinding(IsVisibleProperty, new Binding("ShowVersionElement", source: this));
            var versionLabel = new Label();
            versionLabel.SetBinding(IsVisibleProperty, new Binding("ShowVersionElement", source: this));
            versionLabel.SetBinding(Label.TextProperty, new Binding("VersionText", source: this));

            // Child order here sets the top-to-bottom order on screen.
            return new StackLayout
            {
                Children =
                {
                    atmSwitch,
                    postOfficeSwitch,
                    cashLabel,
                    cashbackAtTheTillSwitch,
                    bankingHubsRow,
                    jalmelioRow,
                    institutionLabel,
                    testHeader,
                    testContent,
                    versionHeader,
                    versionLabel
                }
            };
        }
    }
}
