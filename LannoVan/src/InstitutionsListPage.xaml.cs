using System;
using System.Linq;
using LannoVan.Utilities;
using LannoVan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstitutionsListPage : ContentPage
    {
        private readonly AtmAdvancedSearchViewModel advancedSearchViewModel;

        private readonly ToolbarItem selectAllToolbarItem;

        // Used to distinguish a manual deselection of a switch from a programmatic one.
        private bool currentlyPerformingBulkOperation = false;

        /// <summary>
        /// Initialising constructor.
        /// </summary>
        /// <param name="viewModel">View model to get data from.</param>
        public InstitutionsListPage(AtmAdvancedSearchViewModel viewModel)
        {
            advancedSearchViewModel = viewModel;

            NavigationPage.SetBackButtonTitle(this, "Back");

            InitializeComponent();

            // The page shows as busy while the operator list is still null, i.e. not yet loaded.
            SetBinding(IsBusyProperty, new Binding("InstitutionList", converter: new NullToBoolConverter()));

            BindingContext = advancedSearchViewModel;

            // Clearing the selection at once keeps rows from staying highlighted, so tapping one
            // acts only as a toggle.
            InstitutionListView.ItemSelected += (s, e) => InstitutionListView.SelectedItem = null;
            InstitutionListView.ItemTapped += (s, e) =>
            {
                InstitutionListItemViewModel ins = e.Item as InstitutionListItemViewModel;

                // Tapping anywhere on the row flips its switch. The two-way binding then raises
                // OnChanged, which refreshes the title.
                if (ins != null) ins.WillFilter = !ins.WillFilter;
            };

            selectAllToolbarItem = new ToolbarItem();
        }

        /// <summary>
        /// Triggered when 'Select All' is pressed.
        /// </summary>
        /// <param name="sender">The caller.</param>
        /// <param name="ev">Not used.</param>
        private void SelectAllInstitutions(object sender, EventArgs ev)
        {
            // We want to disable triggering the update checks on switches as we want a single 'check' after the update is done.
            currentlyPerformingBulkOperation = true;

            foreach (var ins in advancedSearchViewModel.InstitutionList)
            {
                ins.WillFilter = true;
            }

            // Return to normal state.
            currentlyPerformingBulkOperation = false;
            UpdateTitleBar();
        }

        /// <summary>
        /// Triggered when 'Deselect All' is pressed.
        /// </summary>
        /// <param name="sender">The caller.</param>
        /// <param name="ev">Not used.</param>
        private void DeselectAllInstitutions(object sender, EventArgs ev)
        {
            // We want to disable triggering the update checks on switches as we want a single 'check' after the update is done.
            currentlyPerformingBulkOperation = true;

            foreach (var ins in advancedSearchViewModel.InstitutionList)
            {
                ins.WillFilter = false;
            }

            // Return to normal state.
            currentlyPerformingBulkOperation = false;
            UpdateTitleBar();
        }

        /// <summary>
        /// Triggered when this page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Disable the master(side) menu and re-enable the navigation bar.
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
            NavigationPage.SetHasNavigationBar(this, true);

            UpdateTitleBar();

            // Subscribed only while visible and removed in OnDisappearing, so a hidden page never
            // handles view model changes.
            advancedSearchViewModel.PropertyChanged += AdvancedSearchViewModel_PropertyChanged;
        }

        /// <summary>
        /// Triggered when this page disappears.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            advancedSearchViewModel.PropertyChanged -= AdvancedSearchViewModel_PropertyChanged;

            // If every operator is selected, clear the selection so the maps update to have no filter.
            if(advancedSearchViewModel.InstitutionList?.All(ins => ins.WillFilter) ?? false)
            {
                DeselectAllInstitutions(this, EventArgs.Empty);
            }

            App.Current.SidebarPage.UpdateInstitutionsText();
            // Runs after the possible clear, so the menu text and search see the final selection.
            advancedSearchViewModel.TriggerViewModelChanged();
        }

        private void AdvancedSearchViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AtmAdvancedSearchViewModel.InstitutionList))
            {
                UpdateTitleBar();
            }
        }

        /// <summary>
        /// Shows "Deselect all" while any switch is on and removes the button when none are. The
        /// text check stops the click handler being attached again on every refresh, and the
        /// handler is never detached, so the button only ever clears.
        /// </summary>
        private void UpdateToolbarItem(bool deselect)
        {
            if (deselect && selectAllToolbarItem.Text != "Deselect all")
            {
                selectAllToolbarItem.Text = "Deselect all";
                selectAllToolbarItem.Clicked += DeselectAllInstitutions;

                // Only one toolbar item is ever added, so an empty collection means the button is
                // not yet shown.
                if (ToolbarItems.Count <= 0)
                {
                    ToolbarItems.Add(selectAllToolbarItem);
                }

            }
            else if (!deselect && !string.IsNullOrEmpty(selectAllToolbarItem.Text))
            {
                selectAllToolbarItem.Text = "";
                if (ToolbarItems.Count > 0)
                {
                    ToolbarItems.Remove(selectAllToolbarItem);
                }

            }
        }

        /// <summary>
        /// Shared by the page lifecycle, the switch handler, the bulk actions and view model list
        /// changes. A null list is treated like an empty selection for the title, but the toolbar
        /// is left untouched.
        /// </summary>
        private void UpdateTitleBar()
        {
            var list = advancedSearchViewModel.InstitutionList;
            if (list == null)
            {
                Title = "Operators to filter by";
                return;
            }

            // Example: 3 of 5 switches on gives "3 Filters selected", and 1 gives "1 Filter
            // selected".
            int filteredInstitutions = list.Where(ins => ins.WillFilter).Count();

            if (filteredInstitutions == 0)
            {
                Title = "Operators to filter by";
                UpdateToolbarItem(false);
            }
            else
            {
                Title = $"{filteredInstitutions.ToString()} Filter{(filteredInstitutions == 1 ? "" : "s")} selected";

                // Don't try to 'Select all' if some filters are applied.
                UpdateToolbarItem(true);
            }

        }

        private void SwitchCell_OnChanged(object sender, ToggledEventArgs e)
        {
            // Bulk actions set every switch in turn, and each change raises this event. Skipping
            // those and refreshing once at the end avoids one title update per row.
            if (!currentlyPerformingBulkOperation)
                UpdateTitleBar();
        }
    }
}
