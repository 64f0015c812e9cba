/*
 * Builds the map page's view tree in code: a RelativeLayout stacks a full-size map, a hidden
 * search-area button, a search bar with suggestions, a location button, a list panel and a detail
 * panel, with later children drawn on top. The list-row and detail template selectors are stored
 * in Resources first, because later views fetch them by key.
 */
using FFImageLoading.Forms;
using LannoVan.Core.Controls;
using LannoVan.Core.Controls.Details;
using LannoVan.Core.Controls.List;
using LannoVan.Core.Maps;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.Core
{
    public partial class MapPage : ContentPage
    {
        private MapPage MapContentPage;
        private RelativeLayout MapPageLayout;
        private CustomMap MainMap;
        private Frame SearchMapViewFrame;
        private CustomButton SearchMapViewButton;
        private Frame SearchBarFrame;
        private StackLayout SearchBarLayout;
        private CustomButton HamburgerButton;
        private SearchBar SearchBox;
        private ListView SearchSuggestions;
        private ActivityIndicator SearchSuggestionsLoading;
        private ContentView BottomButtons;
        private ImageButton UserLocationButton;
        private Frame ATMListFrame;
        private TappableStackLayout ATMListHeader;
        private CachedImage ATMListDragHandle;
        private Label ATMListHeaderLabel;
        private Label ATMListHeaderSearchFiltersActiveLabel;
        private ActivityIndicator ATMListHeaderLoading;
        private ListView ATMList;
        private LocationDetailFrame LocationDetailFrame;

        /// <summary>
        /// Returns the value for Device.RuntimePlatform; any other platform gets default(T), such
        /// as false, 0.0 or a zero Thickness.
        /// </summary>
        private static T ForPlatform<T>(T iOSValue, T androidValue)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOSValue;
                case Device.Android:
                    return androidValue;
                default:
                    return default(T);
            }
        }

        /// <summary>
        /// The list and detail frames take Y equal to the parent height, so they start just below
        /// the visible area until TranslationY shifts them up.
        /// </summary>
        private void InitializeComponent()
        {
            MapContentPage = this;
            Padding = ForPlatform(new Thickness(0, 20, 0, 0), new Thickness(0, 0, 0, 0));

            Resources.Add("hamburgerMenuLabeller", new HamburgerLabelConverter());
            var atmListItemDataTemplateSelector = new LocationDataTemplateSelector();
            atmListItemDataTemplateSelector.Atm = new DataTemplate(() =>
            {
                var atmAddressLayoutDataTemplate = new AtmAddressLayoutDataTemplate();
                atmAddressLayoutDataTemplate.SetBindings(this);
                return atmAddressLayoutDataTemplate.DataTemplate;
            });
            atmListItemDataTemplateSelector.PostOffice = new DataTemplate(() =>
            {
                var postOfficeAddressLayoutDataTemplate = new PostOfficeAddressLayoutDataTemplate();
                postOfficeAddressLayoutDataTemplate.SetBindings(this);
                return postOfficeAddressLayoutDataTemplate.DataTemplate;
            });
            atmListItemDataTemplateSelector.BankingHub = new DataTemplate(() =>
            {
                var bankingHubAddressLayoutDataTemplate = new BankingHubAddressLayoutDataTemplate();
                bankingHubAddressLayoutDataTemplate.SetBindings(this);
                return bankingHubAddressLayoutDataTemplate.DataTemplate;
            });
            atmListItemDataTemplateSelector.JalmelioCashbackPoint = new DataTemplate(() =>
            {
                var jalmelioCashbackPointLayoutDataTemplate = new JalmelioCashbackPointLayoutDataTemplate();
                jalmelioCashbackPointLayoutDataTemplate.SetBindings(this);
                return jalmelioCashbackPointLayoutDataTemplate.DataTemplate;
            });
            Resources.Add("atmListItemDataTemplateSelector", atmListItemDataTemplateSelector);
            var locationDetailDataTemplateSelector = new LocationDataTemplateSelector();
            locationDetailDataTemplateSelector.Atm = new DataTemplate(() =>
            {
                var locationDetailFrameAtmDataTemplate = new LocationDetailFrameAtmDataTemplate();
                locationDetailFrameAtmDataTemplate.SetBindings(this);
                return locationDetailFrameAtmDataTemplate.DataTemplate;
            });
            locationDetailDataTemplateSelector.PostOffice = new DataTemplate(() =>
            {
                var locationDetailFramePostOfficeDataTemplate = new LocationDetailFramePostOfficeDataTemplate();
                locationDetailFramePostOfficeDataTemplate.SetBindings(this);
                return locationDetailFramePostOfficeDataTemplate.DataTemplate;
            });
            locationDetailDataTemplateSelector.BankingHub = new DataTemplate(() =>
            {
                var locationDetailFrameBankingHubDataTemplate = new LocationDetailFrameBankingHubDataTemplate();
                locationDetailFrameBankingHubDataTemplate.SetBindings(this);
                return locationDetailFrameBankingHubDataTemplate.DataTemplate;
            });
            locationDetailDataTemplateSelector.JalmelioCashbackPoint = new DataTemplate(() =>
            {
                var jalmelioCashbackPointDataTemplate = new LocationDetailFrameJalmelioCashbackPointDataTemplate();
                jalmelioCashbackPointDataTemplate.SetBindings(this);
                return jalmelioCashbackPointDataTemplate.DataTemplate;
            });
            Resources.Add("locationDetailDataTemplateSelector", locationDetailDataTemplateSelector);

            MapPageLayout = new RelativeLayout();
            MapPageLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            MapPageLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            MapPageLayout.IsClippedToBounds = true;

            MainMap = new CustomMap();
            MainMap.MapType = MapType.Street;

            MainMap.SetValue(iOSAccessibility.AccessibilityElementsHiddenProperty, true);
            MainMap.SetValue(iOSAccessibility.IsAccessibleElementProperty, (bool?)true);
            MainMap.SetValue(AndroidAccessibility.ContentDescriptionProperty, "Map of ATMs. Refer to ATM List for details");
            MainMap.SetValue(iOSAccessibility.AccessibilityLabelProperty, "Map of ATMs. Refer to ATM List for details");

            MainMap.SetValue(RelativeLayout.XConstraintProperty, Constraint.Constant(0.0));
            MainMap.SetValue(RelativeLayout.YConstraintProperty, Constraint.Constant(0.0));
            MainMap.SetValue(RelativeLayout.WidthConstraintProperty, Constraint.RelativeToParent((parent) => { return parent.Width; }));
            MainMap.SetValue(RelativeLayout.HeightConstraintProperty, Constraint.RelativeToParent((parent) => { return parent.Height; }));
            ((Layout<View>)MapPageLayout).Children.Add(MainMap);

            var searchMapViewLayout = new StackLayout();
            searchMapViewLayout.SetValue(AndroidAccessibility.ImportantForAccessibilityProperty, ImportantForAccessibility.NoHideDescendants);
            searchMapViewLayout.SetValue(iOSAccessibility.IsAccessibleElementProperty, (bool?)false);
            searchMapViewLayout.SetValue(iOSAccessibility.AccessibilityElementsHiddenProperty, true);
            searchMapViewLayout.SetValue(RelativeLayout.XConstraintProperty, Constraint.RelativeToParent(parent => 0));
            searchMapViewLayout.SetValue(RelativeLayout.YConstraintProperty, Constraint.RelativeToParent(parent => 72));
            searchMapViewLayout.SetValue(RelativeLayout.WidthConstraintProperty, Constraint.RelativeToParent(parent => parent.Width));
            SearchMapViewButton = new CustomButton
            {
                HeightRequest = 48,
                BackgroundColor = Color.FromHex("#FCFAFC"),
                Padding = new Thickness(8, 0, 8, 0),
                DisableShadow = true,
                Text = "Search area for ATMs / Post Offices",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Opacity = 1,
                CornerRadius = 0
            };
            SearchMapViewButton.SetValue(AndroidAccessibility.ContentDescriptionProperty, "Search area for ATMs / Post Offices");
            SearchMapViewButton.Clicked += OnSearchMapViewButtonClicked;
            SearchMapViewFrame = new Frame
            {
                HasShadow = true,
                Opacity = 0,
                IsVisible = false,
                BackgroundColor = Color.FromHex("#FCFAFC"),
                BorderColor = Color.FromHex("#FCFAFC"),
                MinimumWidthRequest = 0,
                MinimumHeightRequest = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                Content = SearchMapViewButton
            };
            searchMapViewLayout.Children.Add(SearchMapViewFrame);
            ((Layout<View>)MapPageLayout).Children.Add(searchMapViewLayout);

            SearchBarFrame = new Frame
            {
                Padding = new Thickness(0,0,0,0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = ForPlatform(Color.FromHex("#c9c9ce"), Color.White),
                BackgroundColor = ForPlatform(Color.White, Color.White),
                HasShadow = ForPlatform(false, true),
            };
            SearchBarFrame.SetValue(RelativeLayout.XConstraintProperty, Constraint.Constant(8));
            SearchBarFrame.SetValue(RelativeLayout.YConstraintProperty, Constraint.Constant(8));
            SearchBarFrame.SetValue(RelativeLayout.WidthConstraintProperty, Constraint.RelativeToParent((parent) => { return parent.Width - 16; }));
            SearchBarFrame.Padding = new Thickness(0, 0, 0, 0);
            SearchBarLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0,
            };

            var hamburgerButtonLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
            };

            HamburgerButton = new CustomButton
            {
                DisableShadow = true,
                BackgroundColor = Color.White,
                BorderColor = Color.White,
                ImageSource = ImageSource.FromFile("hamburger_menu.png"),
                Text = "",
                WidthRequest = 56,
                HeightRequest = 48
            };
            HamburgerButton.SetBinding(AndroidAccessibility.ContentDescriptionProperty,
                new Binding("IsPresented", converter: (IValueConverter)Resources["hamburgerMenuLabeller"]));
            HamburgerButton.SetBinding(iOSAccessibility.AccessibilityLabelProperty,
                new Binding("IsPresented", converter: (IValueConverter)Resources["hamburgerMenuLabeller"]));
            hamburgerButtonLayout.Children.Add(HamburgerButton);

            SearchBox = new SearchBar
            {
                HorizontalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = ForPlatform(new Thickness(0, -1, 0, -1), new Thickness(0, 4, 0, 4)),
            };
            hamburgerButtonLayout.Children.Add(SearchBox);
            SearchBarLayout.Children.Add(hamburgerButtonLayout);

            SearchSuggestions = new ListView(ListViewCachingStrategy.RetainElement)
            {
                Margin = new Thickness(0, 0, 0, 0),
                IsEnabled = true,
                IsVisible = false,
                MinimumHeightRequest = 0,
                RowHeight = 48,
                IsPullToRefreshEnabled = false,
                IsGroupingEnabled = false,
                VerticalOptions = LayoutOptions.Start
            };
            SearchBarLayout.Children.Add(SearchSuggestions);

            SearchSuggestionsLoading = new ActivityIndicator
            {
                Margin = new Thickness(0, 8, 0, 8),
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false,
                IsRunning = false,
                HeightRequest = 24,
                WidthRequest = 24
            };
            SearchBarLayout.Children.Add(SearchSuggestionsLoading);

            SearchBarFrame.Content = SearchBarLayout;
            ((Layout<View>)MapPageLayout).Children.Add(SearchBarFrame);

            BottomButtons = new ContentView();
            BottomButtons.SetValue(RelativeLayout.XConstraintProperty, Constraint.Constant(0.0));
            BottomButtons.SetValue(RelativeLayout.YConstraintProperty, Constraint.Constant(0.0));
            BottomButtons.SetValue(RelativeLayout.WidthConstraintProperty, Constraint.RelativeToParent((parent) => { return parent.Width; }));
            BottomButtons.SetValue(RelativeLayout.HeightConstraintProperty, Constraint.RelativeToParent((parent) => { return parent.Height; }));
            BottomButtons.VerticalOptions = LayoutOptions.End;
            BottomButtons.HorizontalOptions = LayoutOptions.End;
            BottomButtons.Padding = new Thickness(0, 0, 8, 8);
            BottomButtons.TranslationY = ATMListHeaderTranslationY;
            var bottomButtonsFrame = new Frame
            {
                BackgroundColor = Color.FromHex("#FCFAFC"),
                BorderColor = Color.FromHex("#FCFAFC"),
                Padding = new Thickness(0),
                HasShadow = ForPlatform(false, true),
            };

            UserLocationButton = new ImageButton
            {
                Source = ImageSource.FromFile("UserLocationInactive"),
                BackgroundColor = Color.FromHex("#FCFAFC"),
                BorderColor = Color.Transparent,
                WidthRequest = ForPlatform(40.0, 56.0),
                HeightRequest = ForPlatform(40.0, 56.0),
                Padding = ForPlatform(new Thickness(8, 8, 8, 8), new Thickness(16, 16, 16, 16)),
            };
            UserLocationButton.SetValue(AndroidAccessibility.ContentDescriptionProperty, "Find ATMs near your location");
            UserLocationButton.SetValue(iOSAccessibility.AccessibilityLabelProperty, "Find ATMs near your location");
            UserLocationButton.SetValue(iOSAccessibility.AccessibilityTraitsProperty, iOSAccessibility.UIAccessibilityTraits.Button | iOSAccessibility.UIAccessibilityTraits.StartsMediaSession);

            bottomButtonsFrame.Content = UserLocationButton;
            BottomButtons.Content = bottomButtonsFrame;
            ((Layout<View>)MapPageLayout).Children.Add(BottomButtons);

            ATMListFrame = new Frame
            {
                BackgroundColor = Color.White,
            };
            ATMListFrame.SetValue(RelativeLayout.WidthConstraintProperty, Constraint.RelativeToParent((parent) => { return parent.Width; }));
            ATMListFrame.SetValue(RelativeLayout.HeightConstraintProperty, Constraint.RelativeToParent((parent) => { return parent.Height * 0.6; }));
            ATMListFrame.SetValue(RelativeLayout.YConstraintProperty, Constraint.RelativeToParent((parent) => { return parent.Height; }));
            ATMListFrame.SetValue(RelativeLayout.XConstraintProperty, Constraint.Constant(0.0));
            ATMListFrame.TranslationY = ATMListHeaderTranslationY;
            ATMListFrame.IsVisible = true;
            ATMListFrame.BorderColor = Color.White;
            ATMListFrame.HasShadow = true;
            ATMListFrame.Padding = new Thickness(0, 0, 0, 0);

            var listBoxWithHeader = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
            };

            ATMListHeader = new TappableStackLayout
            {
                BackgroundColor = Color.White,
                HeightRequest = ATMListHeaderHeight,
                MinimumHeightRequest = ATMListHeaderHeight,
                Padding = new Thickness(16, 0, 16, 0),
                Spacing = 16,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill
            };
            ATMListDragHandle = new CachedImage
            {
                DownsampleToViewSize = true,
                IsVisible = false,
                Rotation = 0,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("details_up_arrow.png"),
                HeightRequest = 24,
                WidthRequest = 24,
                VerticalOptions = LayoutOptions.Center
            };
            ATMListHeader.Children.Add(ATMListDragHandle);

            var atmListTitleLayout = new StackLayout
            {
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Spacing = 4
            };
            ATMListHeaderLabel = new Label
            {
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                Text = "ATM List"
            };
            atmListTitleLayout.Children.Add(ATMListHeaderLabel);

            ATMListHeaderSearchFiltersActiveLabel = new Label
            {
                IsVisible = false,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Opacity = 0.54,
                FontSize = 14,
                Text = "Search filters active"
            };
            atmListTitleLayout.Children.Add(ATMListHeaderSearchFiltersActiveLabel);

            ATMListHeader.Children.Add(atmListTitleLayout);

            ATMListHeaderLoading = new ActivityIndicator
            {
                InputTransparent = true,
                HeightRequest = 24,
                WidthRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                IsVisible = false
            };
            ATMListHeader.Children.Add(ATMListHeaderLoading);
            listBoxWithHeader.Children.Add(ATMListHeader);

            listBoxWithHeader.Children.Add(new BoxView()
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromRgba(240, 240, 240, 255),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            });

            ATMList = new ListView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                Margin = new Thickness(0, 0, 0, 0),
                SeparatorVisibility = SeparatorVisibility.Default,
                ItemTemplate = (Resources["atmListItemDataTemplateSelector"] as DataTemplate)
            };
            listBoxWithHeader.Children.Add(ATMList);

            ATMListFrame.Content = listBoxWithHeader;
            ((Layout<View>)MapPageLayout).Children.Add(ATMListFrame);

            LocationDetailFrame = new LocationDetailFrame();
            LocationDetailFrame.SetValue(RelativeLayout.WidthConstraintProperty, Constraint.RelativeToParent((parent) => { return parent.Width - 16; }));
            LocationDetailFrame.SetValue(RelativeLayout.HeightConstraintProperty, Constraint.RelativeToParent((parent) => { return parent.Height; }));
            LocationDetailFrame.SetValue(RelativeLayout.XConstraintProperty, Constraint.Constant(8));
            LocationDetailFrame.SetValue(RelativeLayout.YConstraintProperty, Constraint.RelativeToParent((parent) => { return parent.Height; }));
            LocationDetailFrame.TranslationY = 0;
            LocationDetailFrame.IsVisible = false;
            LocationDetailFrame.BorderColor = Color.White;
            LocationDetailFrame.BackgroundColor = Color.White;
            LocationDetailFrame.HasShadow = true;
            LocationDetailFrame.Padding = new Thickness(0, 0, 0, 0);
            LocationDetailFrame.IsClippedToBounds = false;
            LocationDetailFrame.DetailTemplateSelector = Resources["locationDetailDataTemplateSelector"] as DataTemplateSelector;
            ((Layout<View>)MapPageLayout).Children.Add(LocationDetailFrame);
            this.Content = MapPageLayout;
        }
    }
}
