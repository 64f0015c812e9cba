/*
 * Builds the page's view tree in code, layering search controls, a location list and a hidden
 * detail panel over a full-screen map.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using LannoVan.Controls;
using LannoVan.Controls.Details;
using LannoVan.Maps;

namespace LannoVan
{
    public partial class MapPage : ContentPage
    {
        /// <summary>
        /// The list and detail frames are placed with Y equal to the parent's height, so they sit
        /// below the visible area until a TranslationY moves them up.
        /// </summary>
        private void InitializeComponent()
        {
            var lightGrey = Color.FromRgb(251, 250, 251);

            MapContentPage = this;
            Padding = new OnPlatform<Thickness>
            {
                Android = new Thickness(0, 0, 0, 0),
                iOS = new Thickness(0, 20, 0, 0),
                WinPhone = new Thickness(20, 20, 20, 20)
            };

            var hamburgerMenuLabeller = new HamburgerLabelConverter();
            Resources.Add("hamburgerMenuLabeller", hamburgerMenuLabeller);

            var atmListItemDataTemplateSelector = new LocationDataTemplateSelector();
            var atmListItemTemplate = new DataTemplate();
            ((IDataTemplate)atmListItemTemplate).LoadTemplate = new AtmListItemTemplateLoader
            {
                parentValues = new object[] { atmListItemTemplate, atmListItemDataTemplateSelector, this },
                root = this
            }.LoadDataTemplate;
            atmListItemDataTemplateSelector.Atm = atmListItemTemplate;
            var postOfficeListItemTemplate = new DataTemplate();
            ((IDataTemplate)postOfficeListItemTemplate).LoadTemplate = new PostOfficeListItemTemplateLoader
            {
                parentValues = new object[] { postOfficeListItemTemplate, atmListItemDataTemplateSelector, this },
                root = this
            }.LoadDataTemplate;
            atmListItemDataTemplateSelector.PostOffice = postOfficeListItemTemplate;
            Resources.Add("atmListItemDataTemplateSelector", atmListItemDataTemplateSelector);

            var locationDetailDataTemplateSelector = new LocationDataTemplateSelector();
            var atmDetailTemplate = new DataTemplate();
            ((IDataTemplate)atmDetailTemplate).LoadTemplate = new AtmDetailTemplateLoader
            {
                parentValues = new object[] { atmDetailTemplate, locationDetailDataTemplateSelector, this },
                root = this
            }.LoadDataTemplate;
            locationDetailDataTemplateSelector.Atm = atmDetailTemplate;
            var postOfficeDetailTemplate = new DataTemplate();
            ((IDataTemplate)postOfficeDetailTemplate).LoadTemplate = new PostOfficeDetailTemplateLoader
            {
                parentValues = new object[] { postOfficeDetailTemplate, locationDetailDataTemplateSelector, this },
                root = this
            }.LoadDataTemplate;
            locationDetailDataTemplateSelector.PostOffice = postOfficeDetailTemplate;
            Resources.Add("locationDetailDataTemplateSelector", locationDetailDataTemplateSelector);

            MapPageLayout = new RelativeLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true
            };

            // Map
            MainMap = new CustomMap { MapType = MapType.Street };
            MainMap.SetValue(iOSAccessibility.AccessibilityElementsHiddenProperty, true);
            MainMap.SetValue(iOSAccessibility.IsAccessibleElementProperty, (bool?)true);
            MainMap.SetValue(AndroidAccessibility.ContentDescriptionProperty, "Map of ATMs. Refer to ATM List for details");
            MainMap.SetValue(iOSAccessibility.AccessibilityLabelProperty, "Map of ATMs. Refer to ATM List for details");
            MapPageLayout.Children.Add(MainMap,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            // Search map area button
            var searchMapViewLayout = new StackLayout();
            searchMapViewLayout.SetValue(AndroidAccessibility.ImportantForAccessibilityProperty, ImportantForAccessibility.NoHideDescendants);
            searchMapViewLayout.SetValue(iOSAccessibility.IsAccessibleElementProperty, (bool?)false);
            searchMapViewLayout.SetValue(iOSAccessibility.AccessibilityElementsHiddenProperty, true);

            SearchMapViewFrame = new Frame
            {
                HasShadow = true,
                Opacity = 0,
                IsVisible = false,
                BackgroundColor = lightGrey,
                OutlineColor = lightGrey,
                MinimumWidthRequest = 0,
                MinimumHeightRequest = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center
            };

            SearchMapViewButton = new CustomButton
            {
                HeightRequest = 48,
                BackgroundColor = lightGrey,
                Padding = new Thickness(8, 0, 8, 0),
                Text = "Search area for ATMs / Post Offices",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Opacity = 1,
                CornerRadius = 0
            };
            SearchMapViewButton.SetValue(CustomButton.DisableShadowProperty, true);
            SearchMapViewButton.SetValue(AndroidAccessibility.ContentDescriptionProperty, "Search area for ATMs / Post Offices");
            SearchMapViewButton.Clicked += OnSearchMapViewButtonClicked;

            SearchMapViewFrame.Content = SearchMapViewButton;
            searchMapViewLayout.Children.Add(SearchMapViewFrame);
            MapPageLayout.Children.Add(searchMapViewLayout,
                Constraint.Constant(0),
                Constraint.Constant(72),
                Constraint.RelativeToParent(parent => parent.Width));

            // Search bar
            SearchBarFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = new OnPlatform<Color>
                {
                    iOS = Color.FromRgb(201, 201, 206),
                    Android = Color.White
                },
                BackgroundColor = new OnPlatform<Color>
                {
                    iOS = Color.White,
                    Android = Color.White
                },
                HasShadow = new OnPlatform<bool>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { Device.iOS }, Value = false },
                        new On { Platform = new List<string> { Device.Android }, Value = true }
                    }
                }
            };

            SearchBarLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0
            };

            var searchRowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            HamburgerButton = new CustomButton
            {
                BackgroundColor = Color.White,
                BorderColor = Color.White,
                Image = "hamburger_menu.png",
                Text = "",
                WidthRequest = 56,
                HeightRequest = 48
            };
            HamburgerButton.SetBinding(AndroidAccessibility.ContentDescriptionProperty, new Binding("IsPresented", converter: hamburgerMenuLabeller));
            HamburgerButton.SetValue(CustomButton.DisableShadowProperty, true);
            HamburgerButton.SetBinding(iOSAccessibility.AccessibilityLabelProperty, new Binding("IsPresented", converter: hamburgerMenuLabeller));
            searchRowLayout.Children.Add(HamburgerButton);

            SearchBox = new SearchBar
            {
                HorizontalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new OnPlatform<Thickness>
                {
                    iOS = new Thickness(0, -1, 0, -1),
                    Android = new Thickness(0, 4, 0, 4)
                }
            };
            searchRowLayout.Children.Add(SearchBox);
            SearchBarLayout.Children.Add(searchRowLayout);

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
            MapPageLayout.Children.Add(SearchBarFrame,
                Constraint.Constant(8),
                Constraint.Constant(8),
                Constraint.RelativeToParent(parent => parent.Width - 16));

            // Bottom buttons
            BottomButtons = new ContentView
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(0, 0, 8, 8),
                TranslationY = ATMListHeaderTranslationY
            };

            var userLocationFrame = new Frame
            {
                BackgroundColor = lightGrey,
                BorderColor = lightGrey,
                Padding = new Thickness(0),
                HasShadow = new OnPlatform<bool>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { Device.iOS }, Value = false },
                        new On { Platform = new List<string> { Device.Android }, Value = true }
                    }
                }
            };

            UserLocationButton = new ImageButton
            {
                Source = "UserLocationInactive",
                BackgroundColor = lightGrey,
                BorderColor = Color.Transparent,
                WidthRequest = new OnPlatform<double>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { Device.Android }, Value = 56d },
                        new On { Platform = new List<string> { Device.iOS }, Value = 40d }
                    }
                },
                Padding = new OnPlatform<Thickness>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { Device.Android }, Value = new Thickness(16, 16, 16, 16) },
                        new On { Platform = new List<string> { Device.iOS }, Value = new Thickness(8, 8, 8, 8) }
                    }
                },
                HeightRequest = new OnPlatform<double>
                {
                    Platforms =
                    {
                        new On { Platform = new List<string> { Device.Android }, Value = 56d },
                        new On { Platform = new List<string> { Device.iOS }, Value = 40d }
                    }
                }
            };
            UserLocationButton.Clicked += OnUserLocationButtonClicked;
            UserLocationButton.SetValue(AndroidAccessibility.ContentDescriptionProperty, "Find ATMs near your location");
            UserLocationButton.SetValue(iOSAccessibility.AccessibilityLabelProperty, "Find ATMs near your location");
            UserLocationButton.SetValue(iOSAccessibility.AccessibilityTraitsProperty,
                iOSAccessibility.UIAccessibilityTraits.Button | iOSAccessibility.UIAccessibilityTraits.StartsMediaSession);

            userLocationFrame.Content = UserLocationButton;
            BottomButtons.Content = userLocationFrame;
            MapPageLayout.Children.Add(BottomButtons,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            // ATM list
            ATMListFrame = new Frame
            {
                BackgroundColor = Color.White,
                TranslationY = ATMListHeaderTranslationY,
                IsVisible = true,
                OutlineColor = Color.White,
                HasShadow = true,
                Padding = new Thickness(0, 0, 0, 0)
            };

            var atmListLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Vertical,
                Spacing = 0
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
                Source = "details_up_arrow.png",
                HeightRequest = 24,
                WidthRequest = 24,
                VerticalOptions = LayoutOptions.Center
            };
            ATMListHeader.Children.Add(ATMListDragHandle);

            var atmListHeaderLabelLayout = new StackLayout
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
            atmListHeaderLabelLayout.Children.Add(ATMListHeaderLabel);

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
            atmListHeaderLabelLayout.Children.Add(ATMListHeaderSearchFiltersActiveLabel);
            ATMListHeader.Children.Add(atmListHeaderLabelLayout);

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
            atmListLayout.Children.Add(ATMListHeader);

            atmListLayout.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromRgb(240, 240, 240),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            });

            ATMList = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                Margin = new Thickness(0),
                SeparatorVisibility = SeparatorVisibility.Default,
                ItemTemplate = atmListItemDataTemplateSelector
            };
            atmListLayout.Children.Add(ATMList);

            ATMListFrame.Content = atmListLayout;
            MapPageLayout.Children.Add(ATMListFrame,
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Height),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height * 0.6));

            // Location details
            LocationDetailFrame = new LocationDetailFrame
            {
                TranslationY = 0,
                IsVisible = false,
                BorderColor = Color.White,
                BackgroundColor = Color.White,
                HasShadow = true,
                Padding = new Thickness(0, 0, 0, 0),
                IsClippedToBounds = false
            };
            LocationDetailFrame.DetailTemplateSelector = locationDetailDataTemplateSelector;
            MapPageLayout.Children.Add(LocationDetailFrame,
                Constraint.Constant(8),
                Constraint.RelativeToParent(parent => parent.Height),
                Constraint.RelativeToParent(parent => parent.Width - 16),
                Constraint.RelativeToParent(parent => parent.Height));

            Content = MapPageLayout;
        }
    }
}
