/*
 * Builds the sidebar page's view tree in code: a RelativeLayout holding a scroll view of filter
 * and menu rows, plus a thin translucent strip that is visible only on iOS. InitializeComponent
 * registers two converters as page resources, assembles the rows through the static factory
 * helpers, registers named elements in the page's name scope, assigns them to the page's members,
 * and sets Content last. Filter switches bind two-way to AdvancedSearchViewModel paths on the
 * binding context. Accessibility of the whole layout follows the IsPresented binding.
 */
namespace LannoVan
{
    using System;
    using FFImageLoading.Forms;
    using LannoVan.Controls;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;

    public partial class SidebarPage : ContentPage
    {
        private void InitializeComponent()
        {
            var androidAccessibilityConverter = new AndroidAccessibilityImportantBooleanConverter();
            var invertBooleanConverter = new InverseBooleanConverter();

            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("androidAccessibilityImportanceBoolConverter", androidAccessibilityConverter);
            resources.Add("invertBoolean", invertBooleanConverter);

            Title = "Contoso Cash Locator";

            BackgroundColor = Color.White;

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            var pageLayout = new RelativeLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            pageLayout.SetBinding(AndroidAccessibility.ImportantForAccessibilityProperty, new Binding("IsPresented", converter: androidAccessibilityConverter));
            pageLayout.SetBinding(iOSAccessibility.AccessibilityElementsHiddenProperty, new Binding("IsPresented", converter: invertBooleanConverter));

            var menuScrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            menuScrollView.SetValue(RelativeLayout.XConstraintProperty, ToConstraint(ConstraintType.RelativeToParent, "Width", 0));
            menuScrollView.SetValue(RelativeLayout.YConstraintProperty, ToConstraint(ConstraintType.RelativeToParent, "Height", 0));
            menuScrollView.SetValue(RelativeLayout.HeightConstraintProperty, ToConstraint(ConstraintType.RelativeToParent, "Height", 1));
            menuScrollView.SetValue(RelativeLayout.WidthConstraintProperty, ToConstraint(ConstraintType.RelativeToParent, "Width", 1));

            var menuLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Spacing = 0
            };

            var menuHeader = new TappableStackLayout {
                BackgroundColor = new Color(0.207843137, 0.415686275, 0.729411765, 1),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.End,
                Spacing = 8,
                Padding = new OnPlatform<Thickness> { Android = new Thickness(16, 16, 16, 16), iOS = new Thickness(16, 36, 16, 16) }
            };
            RegisterName(nameScope, "MenuHeader", menuHeader);

            menuHeader.SetValue(RelativeLayout.HeightConstraintProperty, ToConstraint(ConstraintType.RelativeToParent, "Width", 0.5625));
            menuHeader.SetValue(RelativeLayout.WidthConstraintProperty, ToConstraint(ConstraintType.RelativeToView, "Width", 1));
            menuHeader.SetValue(AndroidAccessibility.ContentDescriptionProperty, "Menu open. Tap to close.");
            menuHeader.SetValue(iOSAccessibility.AccessibilityLabelProperty, "Menu open. Tap to close.");

            menuHeader.Children.Add(new CachedImage {
                DownsampleToViewSize = true,
                Source = "link.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            });

            menuHeader.Children.Add(new Label {
                Text = "Cash Locator",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.End
            });

            menuLayout.Children.Add(menuHeader);

            var searchFiltersLabel = new Label {
                Margin = new Thickness(16, 0, 16, 0),
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 48,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Search Filters"
            };
            RegisterName(nameScope, "SearchFiltersLabel", searchFiltersLabel);

            menuLayout.Children.Add(searchFiltersLabel);

            var fiversSwitch = CreateFilterSwitch("AdvancedSearchViewModel.FiverNotes");
            var fiversLayout = CreateFilterRow("fivers.png", CreateFilterLabel("£5 notes"), fiversSwitch);
            RegisterName(nameScope, "FiversLayout", fiversLayout);
            RegisterName(nameScope, "FiversSwitch", fiversSwitch);
            menuLayout.Children.Add(fiversLayout);

            var audioSwitch = CreateFilterSwitch("AdvancedSearchViewModel.Audio");
            var audioLayout = CreateFilterRow("audio.png", CreateFilterLabel("Audio assistance"), audioSwitch);
            RegisterName(nameScope, "AudioLayout", audioLayout);
            RegisterName(nameScope, "AudioSwitch", audioSwitch);
            menuLayout.Children.Add(audioLayout);

            var wheelchairSwitch = CreateFilterSwitch("AdvancedSearchViewModel.Wheelchair");
            var wheelchairLayout = CreateFilterRow("wheelchair.png", CreateFilterLabel("Wheelchair access"), wheelchairSwitch);
            RegisterName(nameScope, "WheelchairLayout", wheelchairLayout);
            RegisterName(nameScope, "WheelchairSwitch", wheelchairSwitch);
            menuLayout.Children.Add(wheelchairLayout);

            var pinManagementSwitch = CreateFilterSwitch("AdvancedSearchViewModel.PinManagement");
            var pinManagementLayout = CreateFilterRow("pin.png", CreateFilterLabel("PIN management"), pinManagementSwitch);
            RegisterName(nameScope, "PinManagementLayout", pinManagementLayout);
            RegisterName(nameScope, "PinManagementSwitch", pinManagementSwitch);
            menuLayout.Children.Add(pinManagementLayout);

            var freeToUseSwitch = CreateFilterSwitch("AdvancedSearchViewModel.OnlyFreeToUse");
            var freeToUseLayout = CreateFilterRow("free.png", CreateFilterLabel("Only free-to-use"), freeToUseSwitch);
            RegisterName(nameScope, "FreeToUseLayout", freeToUseLayout);
            RegisterName(nameScope, "FreeToUseSwitch", freeToUseSwitch);
            menuLayout.Children.Add(freeToUseLayout);

            var cashLabel = CreateFilterLabel(null);
            cashLabel.SetBinding(Label.TextProperty, "CashText");
            var cashAtTheTillSwitch = CreateFilterSwitch("AdvancedSearchViewModel.IncludeCashbackAtTheTill");
            var cashAtTheTillLayout = CreateFilterRow("cashback_at_till.png", cashLabel, cashAtTheTillSwitch);
            RegisterName(nameScope, "CashAtTheTillLayout", cashAtTheTillLayout);
            RegisterName(nameScope, "CashAtTheTillSwitch", cashAtTheTillSwitch);
            menuLayout.Children.Add(cashAtTheTillLayout);

            var showAllBanksLayout = CreateRow(72);
            RegisterName(nameScope, "ShowAllBanksLayout", showAllBanksLayout);

            showAllBanksLayout.Children.Add(CreateIcon("bank.png"));

            var operatorTextLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(32, 0, 0, 0),
                Spacing = 4,
                VerticalOptions = LayoutOptions.Center
            };

            var operatorLabel = new Label {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Filter by Operator",
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            operatorLabel.SetValue(iOSAccessibility.IsAccessibleElementProperty, true);
            operatorTextLayout.Children.Add(operatorLabel);

            var institutionSubtextLabel = new Label {
                VerticalOptions = LayoutOptions.Center,
                Opacity = 0.54,
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            institutionSubtextLabel.SetValue(iOSAccessibility.IsAccessibleElementProperty, true);
            institutionSubtextLabel.SetBinding(Label.TextProperty, "InstitutionSubtext");
            operatorTextLayout.Children.Add(institutionSubtextLabel);

            showAllBanksLayout.Children.Add(operatorTextLayout);

            showAllBanksLayout.Children.Add(CreateIcon("caret_right.png"));

            menuLayout.Children.Add(showAllBanksLayout);

            menuLayout.Children.Add(CreateSeparator());

            var includePostOfficesSwitch = CreateFilterSwitch("AdvancedSearchViewModel.IncludePostOffices");
            var includePostOfficesLayout = CreateFilterRow("include_post_offices.png", CreateFilterLabel("Show Post Offices"), includePostOfficesSwitch);
            RegisterName(nameScope, "IncludePostOfficesLayout", includePostOfficesLayout);
            RegisterName(nameScope, "IncludePostOfficesSwitch", includePostOfficesSwitch);
            menuLayout.Children.Add(includePostOfficesLayout);

            menuLayout.Children.Add(CreateSeparator());

            var favouritesLayout = CreateRow(48);
            RegisterName(nameScope, "FavouritesLayout", favouritesLayout);

            favouritesLayout.Children.Add(CreateIcon("FavouriteFilled_SideMenu.png"));
            favouritesLayout.Children.Add(CreateFilterLabel("Favourite locations"));

            menuLayout.Children.Add(favouritesLayout);

            var showSettingsLayout = CreateMenuRow("Settings");
            showSettingsLayout.IsEnabled = true;
            RegisterName(nameScope, "ShowSettingsLayout", showSettingsLayout);
            menuLayout.Children.Add(showSettingsLayout);

            var tutorialLayout = CreateMenuRow("Quick start");
            RegisterName(nameScope, "TutorialLayout", tutorialLayout);
            menuLayout.Children.Add(tutorialLayout);

            var adviceLayout = CreateMenuRow("Advice and guidance");
            adviceLayout.IsEnabled = true;
            RegisterName(nameScope, "AdviceLayout", adviceLayout);
            menuLayout.Children.Add(adviceLayout);

            var aboutLayout = CreateMenuRow("About");
            aboutLayout.IsEnabled = true;
            RegisterName(nameScope, "AboutLayout", aboutLayout);
            menuLayout.Children.Add(aboutLayout);

            menuScrollView.Content = menuLayout;
            pageLayout.Children.Add(menuScrollView);

            var backgroundView = new BoxView {
                Opacity = 0.1,
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.Fill
            };

            backgroundView.SetValue(RelativeLayout.WidthConstraintProperty, ToConstraint(ConstraintType.RelativeToParent, "Width", 1));
            backgroundView.SetValue(RelativeLayout.XConstraintProperty, ToConstraint(ConstraintType.RelativeToView, "Width", 0));
            backgroundView.SetValue(RelativeLayout.YConstraintProperty, ToConstraint(ConstraintType.RelativeToView, "Height", 0));

            backgroundView.HeightRequest = new OnPlatform<double> { Android = 24, iOS = 20 };
            backgroundView.IsVisible = new OnPlatform<bool> { Android = false, iOS = true };
            pageLayout.Children.Add(backgroundView);

            MenuHeader = menuHeader;
            SearchFiltersLabel = searchFiltersLabel;
            FiversLayout = fiversLayout;
            FiversSwitch = fiversSwitch;
            AudioLayout = audioLayout;
            AudioSwitch = audioSwitch;
            WheelchairLayout = wheelchairLayout;
            WheelchairSwitch = wheelchairSwitch;
            PinManagementLayout = pinManagementLayout;
            PinManagementSwitch = pinManagementSwitch;
            FreeToUseLayout = freeToUseLayout;
            FreeToUseSwitch = freeToUseSwitch;
            CashAtTheTillLayout = cashAtTheTillLayout;
            CashAtTheTillSwitch = cashAtTheTillSwitch;
            ShowAllBanksLayout = showAllBanksLayout;
            IncludePostOfficesLayout = includePostOfficesLayout;
            IncludePostOfficesSwitch = includePostOfficesSwitch;
            FavouritesLayout = favouritesLayout;
            ShowSettingsLayout = showSettingsLayout;
            TutorialLayout = tutorialLayout;
            AdviceLayout = adviceLayout;
            AboutLayout = aboutLayout;

            Content = pageLayout;
        }

        private static void RegisterName(INameScope nameScope, string name, Element element)
        {
            // Registering the element lets it be looked up by this name in the page's name scope.
            nameScope.RegisterName(name, element);

            // An existing StyleId is kept; only an unset one takes the registered name.
            if (element.StyleId == null)
                element.StyleId = name;
        }

        /// <summary>
        /// The result is factor times the named property of the parent or view, with no constant;
        /// for example, RelativeToParent, "Width", 0.5625 on a 400-wide parent gives 225.
        /// </summary>
        private static Constraint ToConstraint(ConstraintType type, string property, double factor)
        {
            var expression = new ConstraintExpression { Type = type, Property = property, Factor = factor, Constant = 0 };
            return ((IMarkupExtension<Constraint>)expression).ProvideValue(null);
        }

        private static TappableStackLayout CreateRow(double heightRequest)
        {
            return new TappableStackLayout {
                WidthRequest = 1e+010,
                HeightRequest = heightRequest,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(16, 0, 16, 0),
                HorizontalOptions = LayoutOptions.Fill
            };
        }

        private static CachedImage CreateIcon(string source)
        {
            // DownsampleToViewSize decodes the image at the 24 by 24 view size rather than at full
            // resolution.
            return new CachedImage {
                DownsampleToViewSize = true,
                VerticalOptions = LayoutOptions.Center,
                Source = source,
                HeightRequest = 24,
                WidthRequest = 24
            };
        }

        private static Label CreateFilterLabel(string text)
        {
            return new Label {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(32, 0, 0, 0),
                Text = text,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
        }

        private static Switch CreateFilterSwitch(string bindingPath)
        {
            var filterSwitch = new Switch {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // The switch is hidden from Android and iOS accessibility, so screen readers do not
            // stop on it as a separate element.
            filterSwitch.SetValue(AndroidAccessibility.FocusableProperty, false);
            filterSwitch.SetValue(AndroidAccessibility.ImportantForAccessibilityProperty, ImportantForAccessibility.No);
            filterSwitch.SetValue(iOSAccessibility.IsAccessibleElementProperty, false);
            // TwoWay makes a toggle write back to the bound path, and changes to the path move the
            // switch.
            filterSwitch.SetBinding(Switch.IsToggledProperty, bindingPath, BindingMode.TwoWay);
            return filterSwitch;
        }

        private static TappableStackLayout CreateFilterRow(string icon, Label label, Switch filterSwitch)
        {
            // The children go in as icon, label, switch; the label's StartAndExpand pushes the
            // switch to the row's end.
            var row = CreateRow(48);
            row.Children.Add(CreateIcon(icon));
            row.Children.Add(label);
            row.Children.Add(filterSwitch);
            return row;
        }

        private static TappableStackLayout CreateMenuRow(string text)
        {
            var row = CreateRow(48);
            // Menu rows have no icon, so the label has no left margin.
            row.Children.Add(new Label {
                Margin = new Thickness(0, 0, 0, 0),
                Text = text,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            return row;
        }

        private static BoxView CreateSeparator()
        {
            // Draws a one-unit black line at 13% opacity, with 8 units of space above and below.
            return new BoxView {
                BackgroundColor = Color.Black,
                Opacity = 0.13,
                HeightRequest = 1,
                Margin = new Thickness(0, 8, 0, 8),
                HorizontalOptions = LayoutOptions.Fill
            };
        }
    }
}
