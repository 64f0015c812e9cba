/*
 * Shows a Xamarin.Forms list where the user picks which institutions from the shared view model's
 * InstitutionList to filter by; tapping a row flips its WillFilter flag. The title and one toolbar
 * item follow how many are picked. When at least one is picked, the item reads "Deselect all" and
 * clears every flag. The page listens to the view model's PropertyChanged only while it is on
 * screen. On leaving, it clears a full selection, updates the sidebar text and raises the view
 * model's change notice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LannoVan.Core.Utilities;
using LannoVan.Core.ViewModels;
using Xamarin.Forms;

namespace LannoVan.Core
{
    public partial class InstitutionsListPage : ContentPage
    {
        private readonly AtmAdvancedSearchViewModel advancedSearchViewModel;
        private readonly ToolbarItem selectAllToolbarItem;
        /// <summary>
        /// Set while a bulk loop changes flags, so SwitchCell_OnChanged skips redrawing the title
        /// for each row; the bulk method refreshes the title once at the end.
        /// </summary>
        private bool currentlyPerformingBulkOperation;
        
        public InstitutionsListPage(AtmAdvancedSearchViewModel viewModel)
        {
            advancedSearchViewModel = viewModel;
            
            NavigationPage.SetBackButtonTitle(this, "Back");

            InitializeComponent();

            this.SetBinding(IsBusyProperty, new Binding("InstitutionList", converter: new NullToBoolConverter()));

            BindingContext = advancedSearchViewModel;
            
            // Selection is cleared at once so rows never stay highlighted, and a tap works only as
            // a toggle through ItemTapped.
            InstitutionListView.ItemSelected += delegate { InstitutionListView.SelectedItem = null; };
            InstitutionListView.ItemTapped += (s, e) =>
            {
                if (e.Item is InstitutionListItemViewModel institutionItem)
                {
                    institutionItem.WillFilter = !institutionItem.WillFilter;
                }
            };
            
            // Created once with no text; UpdateToolbarItem gives it a label and a handler, and
            // adds it, only when something is picked.
            selectAllToolbarItem = new ToolbarItem();
        }

        void SelectAllInstitutions(object sender, EventArgs ev)
        {
            currentlyPerformingBulkOperation = true;
            
            foreach (var ins in advancedSearchViewModel.InstitutionList)
                      ins.WillFilter = true;
            
            currentlyPerformingBulkOperation = false;
            UpdateTitleBar();
        }

        void DeselectAllInstitutions(object sender, EventArgs ev)
        {
            currentlyPerformingBulkOperation = true;
            
            foreach (var ins in advancedSearchViewModel.InstitutionList)
                             ins.WillFilter = false;
            
            currentlyPerformingBulkOperation = false;
            UpdateTitleBar();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // Closes the side menu and turns off its swipe gesture while this page is shown.
            App.Current.MasterPage.IsPresented = App.Current.MasterPage.IsGestureEnabled = false;
			NavigationPage.SetHasNavigationBar(this, true);

            UpdateTitleBar();

            advancedSearchViewModel.PropertyChanged += AdvancedSearchViewModel_PropertyChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            advancedSearchViewModel.PropertyChanged -= AdvancedSearchViewModel_PropertyChanged;

            // All returns true on an empty list, so an empty list is cleared too; a null list
            // gives false and is left alone.
            var allChecked = advancedSearchViewModel.InstitutionList?.All(ins => ins.WillFilter) ?? false;
            if (allChecked)
            {
                DeselectAllInstitutions(this, EventArgs.Empty);
            }
            
            App.Current.SidebarPage.UpdateInstitutionsText();

            // Comes last, so listeners see the flags after any clearing above.
            advancedSearchViewModel.TriggerViewModelChanged();
        }

        void AdvancedSearchViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InstitutionList")
            {
                UpdateTitleBar();
            }
        }

        void UpdateToolbarItem(bool deselect)
        {
            // The text check keeps the Clicked handler from being attached twice; it is attached
            // only when leaving the empty state and detached on the way back.
            if (deselect && selectAllToolbarItem.Text != "Deselect all")
            {
                selectAllToolbarItem.Text = "Deselect all";
                selectAllToolbarItem.Clicked += DeselectAllInstitutions;

                // The item is added only to an empty toolbar, so repeat calls never add it twice.
                if (ToolbarItems.Count <= 0)
                {
                    ToolbarItems.Add(selectAllToolbarItem);
                }
            }
            else if(!deselect && !string.IsNullOrEmpty(selectAllToolbarItem.Text))
            {
                selectAllToolbarItem.Text = "";
                selectAllToolbarItem.Clicked -= DeselectAllInstitutions;

                if (ToolbarItems.Count > 0)
                {
                    ToolbarItems.Remove(selectAllToolbarItem);
                }
            }
        }

        void UpdateTitleBar()
        {
            var operators = advancedSearchViewModel.InstitutionList;
            if (operators == null)
            {
                Title = $"Operators to filter by";
                return;
            }
            
            // For example, 3 picked of 5 gives "3 Filters selected", and 1 picked gives "1 Filter
            // selected".
            var operatorsToFilterBy = operators.Where(ins => ins.WillFilter).Count();
            if (operatorsToFilterBy == 0)
            {
                Title = $"Operators to filter by";
                UpdateToolbarItem(deselect: false);
            }
            else
            {
                Title = $"{operatorsToFilterBy} Filter" + (operatorsToFilterBy == 1 ? "" : "s") + " selected";
                
                UpdateToolbarItem(deselect: true);
            }
        }

        void SwitchCell_OnChanged(object sender, ToggledEventArgs e)
        {
            // Toggles raised during a bulk loop return here, leaving one title refresh to the bulk
            // method.
            if (currentlyPerformingBulkOperation)
            {
                return;
            }
            
            UpdateTitleBar();
        }
    }
}
