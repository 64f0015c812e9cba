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
        /// <summary>
        /// Builds the whole menu in code. Every element registered by name is also assigned to its
        /// matching property at the end, so a new named element needs both steps.
        /// </summary>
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

            var relativeLayout1 = new RelativeLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            relativeLayout1.SetBinding(AndroidAccessibility.ImportantForAccessibilityProperty, new Binding("IsPresented", converter: androidAccessibilityConverter));
            relativeLayout1.SetBinding(iOSAccessibility.AccessibilityElementsHiddenProperty, new Binding("IsPresented", converter: invertBooleanConverter));

            var scrollView1 = new ScrollView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            scrollView1.SetValue(RelativeLayout.XConstraintProperty, ToConstraint(ConstraintType.RelativeToParent, "Width", 0));
            scrollView1.SetValue(RelativeLayout.YConstraintProperty, ToConstraint(ConstraintType.RelativeToParent, "Height", 0));
            scrollView1.SetValue(RelativeLayout.HeightConstraintProperty, ToConstraint(ConstraintType.RelativeToParent, "Height", 1));
            scrollView1.SetValue(RelativeLayout.WidthConstraintProperty, ToConstraint(ConstraintType.RelativeToParent, "Width", 1));

            var stackLayout1 = new StackLayout {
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

            stackLayout1.Children.Add(menuHeader);

            var searchFiltersLabel = new Label {
                Margin = new Thickness(16, 0, 16, 0),
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 48,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Search Filters"
            };
            RegisterName(nameScope, "SearchFiltersLabel", searchFiltersLabel);

            stackLayout1.Children.Add(searchFiltersLabel);

            var fiversSwitch = CreateFilterSwitch("AdvancedSearchViewModel.FiverNotes");
            var fiversLayout = CreateFilterRow("fivers.png", CreateFilterLabel("£5 notes"), fiversSwitch);
            RegisterName(nameScope, "FiversLayout", fiversLayout);
            RegisterName(nameScope, "FiversSwitch", fiversSwitch);
            stackLayout1.Children.Add(fiversLayout);

            var audioSwitch = CreateFilterSwitch("AdvancedSearchViewModel.Audio");
            var audioLayout = CreateFilterRow("audio.png", CreateFilterLabel("Audio assistance"), audioSwitch);
            RegisterName(nameScope, "AudioLayout", audioLayout);
            RegisterName(nameScope, "AudioSwitch", audioSwitch);
            stackLayout1.Children.Add(audioLayout);

            var wheelchairSwitch = CreateFilterSwitch("AdvancedSearchViewModel.Wheelchair");
            var wheelchairLayout = CreateFilterRow("wheelchair.png", CreateFilterLabel("Wheelchair access"), wheelchairSwitch);
            RegisterName(nameScope, "WheelchairLayout", wheelchairLayout);
            RegisterName(nameScope, "WheelchairSwitch", wheelchairSwitch);
            stackLayout1.Children.Add(wheelchairLayout);

            var pinManagementSwitch = CreateFilterSwitch("AdvancedSearchViewModel.PinManagement");
            var pinManagementLayout = CreateFilterRow("pin.png", CreateFilterLabel("PIN management"), pinManagementSwitch);
            RegisterName(nameScope, "PinManagementLayout", pinManagementLayout);
            RegisterName(nameScope, "PinManagementSwitch", pinManagementSwitch);
            stackLayout1.Children.Add(pinManagementLayout);

            var freeToUseSwitch = CreateFilterSwitch("AdvancedSearchViewModel.OnlyFreeToUse");
            var freeToUseLayout = CreateFilterRow("free.png", CreateFilterLabel("Only free-to-use"), freeToUseSwitch);
            RegisterName(nameScope, "FreeToUseLayout", freeToUseLayout);
            RegisterName(nameScope, "FreeToUseSwitch", freeToUseSwitch);
            stackLayout1.Children.Add(freeToUseLayout);

            var cashLabel = CreateFilterLabel(null);
            cashLabel.SetBinding(Label.TextProperty, "CashText");
            var cashAtTheTillSwitch = CreateFilterSwitch("AdvancedSearchViewModel.IncludeCashbackAtTheTill");
            var cashAtTheTillLayout = CreateFilterRow("cashback_at_till.png", cashLabel, cashAtTheTillSwitch);
            RegisterName(nameScope, "CashAtTheTillLayout", cashAtTheTillLayout);
            RegisterName(nameScope, "CashAtTheTillSwitch", cashAtTheTillSwitch);
            stackLayout1.Children.Add(cashAtTheTillLayout);

            var showAllBanksLayout = CreateRow(72);
            RegisterName(nameScope, "ShowAllBanksLayout", showAllBanksLayout);

            showAllBanksLayout.Children.Add(CreateIcon("bank.png"));

            var stackLayout2 = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(32, 0, 0, 0),
                Spacing = 4,
                VerticalOptions = LayoutOptions.Center
            };

            var label1 = new Label {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                Text = "Filter by Operator",
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            label1.SetValue(iOSAccessibility.IsAccessibleElementProperty, true);
            stackLayout2.Children.Add(label1);

            var label2 = new Label {
                VerticalOptions = LayoutOptions.Center,
                Opacity = 0.54,
                Margin = new Thickness(0, 0, 0, 0),
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            label2.SetValue(iOSAccessibility.IsAccessibleElementProperty, true);
            label2.SetBinding(Label.TextProperty, "InstitutionSubtext");
            stackLayout2.Children.Add(label2);

            showAllBanksLayout.Children.Add(stackLayout2);

            showAllBanksLayout.Children.Add(CreateIcon("caret_right.png"));

            stackLayout1.Children.Add(showAllBanksLayout);

            stackLayout1.Children.Add(CreateSeparator());

            var includePostOfficesSwitch = CreateFilterSwitch("AdvancedSearchViewModel.IncludePostOffices");
            var includePostOfficesLayout = CreateFilterRow("include_post_offices.png", CreateFilterLabel("Show Post Offices"), includePostOfficesSwitch);
            RegisterName(nameScope, "IncludePostOfficesLayout", includePostOfficesLayout);
            RegisterName(nameScope, "IncludePostOfficesSwitch", includePostOfficesSwitch);
            stackLayout1.Children.Add(includePostOfficesLayout);

            stackLayout1.Children.Add(CreateSeparator());

            var favouritesLayout1 = CreateRow(48);
            RegisterName(nameScope, "FavouritesLayout", favouritesLayout1);

            favouritesLayout1.Children.Add(CreateIcon("FavouriteFilled_SideMenu.png"));
            favouritesLayout1.Children.Add(CreateFilterLabel("Favourite locations"));

            stackLayout1.Children.Add(favouritesLayout1);

            var showSettingsLayout1 = CreateMenuRow("Settings");
            showSettingsLayout1.IsEnabled = true;
            RegisterName(nameScope, "ShowSettingsLayout", showSettingsLayout1);
            stackLayout1.Children.Add(showSettingsLayout1);

            var tutorialLayout1 = CreateMenuRow("Quick start");
            RegisterName(nameScope, "TutorialLayout", tutorialLayout1);
            stackLayout1.Children.Add(tutorialLayout1);

            var adviceLayout1 = CreateMenuRow("Advice and guidance");
            adviceLayout1.IsEnabled = true;
            RegisterName(nameScope, "AdviceLayout", adviceLayout1);
            stackLayout1.Children.Add(adviceLayout1);

            var aboutLayout1 = CreateMenuRow("About");
            aboutLayout1.IsEnabled = true;
            RegisterName(nameScope, "AboutLayout", aboutLayout1);
            stackLayout1.Children.Add(aboutLayout1);

            scrollView1.Content = stackLayout1;
            relativeLayout1.Children.Add(scrollView1);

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
            relativeLayout1.Children.Add(backgroundView);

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
            FavouritesLayout = favouritesLayout1;
            ShowSettingsLayout = showSettingsLayout1;
            TutorialLayout = tutorialLayout1;
            AdviceLayout = adviceLayout1;
            AboutLayout = aboutLayout1;

            Content = relativeLayout1;
        }

        private static void RegisterName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);

            // An element's StyleId is set only if it is still null, so a StyleId that is already
            // set is kept rather than replaced by the registered name.
            if (element.StyleId == null)
                element.StyleId = name;
        }

        private static Constraint ToConstraint(ConstraintType type, string property, double factor)
        {
            // Constant is always 0, so the constraint is just Factor times the parent's property.
            // For example, the header height factor of 0.5625 on a 320-wide parent gives 180.
            var expression = new ConstraintExpression { Type = type, Property = property, Factor = factor, Constant = 0 };
            return ((IMarkupExtension<Constraint>)expression).ProvideValue(null);
        }

        private static TappableStackLayout CreateRow(double heightRequest)
        {
            // The very large WidthRequest makes the row ask for more than any screen, so it takes
            // the full width it is given.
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
            return new CachedImage {
                DownsampleToViewSize = true,
                VerticalOptions = LayoutOptions.Center,
                Source = source,
                HeightRequest = 24,
                WidthRequest = 24
            };
        }

        /// <summary>
        /// Text may be null. The cashback row passes null and binds the text afterwards.
        /// </summary>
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

            // These three lines take the switch out of screen-reader focus on Android and iOS.
            filterSwitch.SetValue(AndroidAccessibility.FocusableProperty, false);
            filterSwitch.SetValue(AndroidAccessibility.ImportantForAccessibilityProperty, ImportantForAccessibility.No);
            filterSwitch.SetValue(iOSAccessibility.IsAccessibleElementProperty, false);
            // TwoWay binding writes each toggle back to the filter property at bindingPath.
            filterSwitch.SetBinding(Switch.IsToggledProperty, bindingPath, BindingMode.TwoWay);
            return filterSwitch;
        }

        private static TappableStackLayout CreateFilterRow(string icon, Label label, Switch filterSwitch)
        {
            var row = CreateRow(48);
            row.Children.Add(CreateIcon(icon));
            row.Children.Add(label);
            row.Children.Add(filterSwitch);
            return row;
        }

        private static TappableStackLayout CreateMenuRow(string text)
        {
            var row = CreateRow(48);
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
