using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LannoVan.Core.Api;
using LannoVan.Core.Api.Dto;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Content;
using LannoVan.Core.Controls;
using LannoVan.Core.Controls.Details;
using LannoVan.Core.Controls.List;
using LannoVan.Core.Helpers;
using LannoVan.Core.Helpers.MapPage;
using LannoVan.Core.Metrics;
using LannoVan.Core.Services;
using LannoVan.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core
{
    public partial class MapPage
    {
        public static readonly double ATMListHeaderHeight = 60;

        /// <summary>
        /// TranslationY at which only the header of the list frame shows. This is the collapsed
        /// resting position.
        /// </summary>
        public static readonly double ATMListHeaderTranslationY = -ATMListHeaderHeight;

        public static readonly double InitialisationLocationAccuracyMax = 250;

        public static MapSpan UkExtent = MapSpan.FromCenterAndRadius(
            new Position(53.5871, -2.6185),
            Distance.FromKilometers(400));

        public static MapSpan OuterUkExtent = new MapSpan(
            new Position(55, -3.5),
            Math.Abs(6.0),
            Math.Abs(-5.5));

        public MapPage()
        {
            MainData.MapPage = this;

            // Any property change on the tabbed page is reported as an IsPresented change.
            MainData.MainTabbedPage.PropertyChanged += (s, e) => OnPropertyChanged(nameof(IsPresented));

            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                SearchMapViewFrame.IsVisible = true;
            }

            MainData.LocatorService.PositionError += (s, e) => { };
            MainData.LocatorService.PositionChanged += async (s, e) => await LocatorService_PositionChanged(s, e).ConfigureAwait(false);

            // ##### MAP SEARCH #####

            SearchSuggestions.SelectedItem = null;

            SearchBox.SearchButtonPressed += async (s, e) => await SearchBox_SearchButtonPressed(s, e).ConfigureAwait(false);
            SearchBox.Focused += async (s, e) => await SearchBox_Focused(s, e).ConfigureAwait(false);
            // Clearing the selection lets the same row be chosen again, since ItemSelected is
            // raised only when the selection changes.
            SearchSuggestions.ItemSelected += (s, e) => SearchSuggestions.SelectedItem = null;

            // ##### ATM DETAIL FRAME #####

            LocationDetailFrame.CloseTapGestureRecognizer.Tapped += (s, e) => HideLocationDetailFrame();

            // ##### ATM LIST #####

            ATMList.SelectedItem = null;

            MainData.AtmViewModel.PropertyChanged += (sender, e) =>
            {
                DebugHelpers.L("atmlist propchange on {0}", e.PropertyName);
            };

            ATMList.ItemSelected += (s, e) =>
            {
                ATMList.SelectedItem = null;
            };

            MainMap.PropertyChanged += (s, e) =>
            {
                UpdateUserLastPositionInViewModels();
            };

            double startTranslationY = 0;
            double lastTotalY = 0;
            bool ignoreNextTap = false;

            _gestureListener.PanUpdated += (s, ea) =>
            {
                // While the list cannot expand, it stays pinned at the header position, and
                // startTranslationY is reset so a later drag starts from there.
                if (!atmListCanExpand)
                {
                    ATMListFrame.TranslationY = startTranslationY = ATMListHeaderTranslationY;
                    return;
                }

                if (ea.StatusType == GestureStatus.Started)
                {
                    startTranslationY = ATMListFrame.TranslationY;
                    lastTotalY = 0;
                }
                else if (ea.StatusType == GestureStatus.Running)
                {
                    // On Android each update's TotalY is added to the current TranslationY. Other
                    // platforms offset from the position saved at Started.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        ATMListFrame.TranslationY = ATMListFrame.TranslationY + ea.TotalY;
                    }
                    else
                    {
                        ATMListFrame.TranslationY = startTranslationY + ea.TotalY;
                    }

                    lastTotalY = ea.TotalY;
                }

                // Clamps the frame between -Height (fully expanded) and the header-only position,
                // whatever the platform's TotalY gave.
                if (ATMListFrame.TranslationY > ATMListHeaderTranslationY)
                {
                    ATMListFrame.TranslationY = ATMListHeaderTranslationY;
                }
                else if (ATMListFrame.TranslationY < -ATMListFrame.Height)
                {
                    ATMListFrame.TranslationY = -ATMListFrame.Height;
                }

                if (ea.StatusType != GestureStatus.Completed)
                {
                    lastTotalY = ea.TotalY;
                    return;
                }

                // Get the current expanded factor (imagine as 1.0f of dragged factor)
                var draggedMultiplier = -(ATMListFrame.TranslationY + ATMListHeaderHeight) / (ATMListFrame.Height - ATMListHeaderHeight);

                // Captured before Show/Hide change it, so the metric records the state before and
                // after the drag.
                var previousAtmListFrameActive = this.AtmListFrameActive;

                // draggedMultiplier is 0 with the frame at the header position (-60) and 1 at
                // -Height. For example, Height 660 and TranslationY -360 give 300 / 600 = 0.5.
                // From collapsed, the list opens only if the last movement was not downward and it
                // was dragged past 10%. From expanded, it closes only if the last movement was not
                // upward and it sits below 90%.
                if (this.AtmListFrameActive == false)
                {
                    if (lastTotalY <= 0 && draggedMultiplier > 0.1)
                    {
                        this.ShowAtmListFrame();
                    }
                    else
                    {
                        this.HideAtmListFrame();
                    }
                }
                else
                {
                    if (lastTotalY >= 0 && draggedMultiplier < 0.9)
                    {
                        this.HideAtmListFrame();
                    }
                    else
                    {
                        this.ShowAtmListFrame();
                    }
                }

                Events.ATMList_Dragged.Track(new Dictionary<string, string>
                {
                    { "BeforeDragListExpanded", previousAtmListFrameActive.ToString() },
                    { "AfterDragListExpanded", this.AtmListFrameActive.ToString() }
                }, new Dictionary<string, double>
                {
                    { "DraggedMultiplier", draggedMultiplier },
                });

                // Every completed drag sets this, so the header tap that follows is dropped rather
                // than toggling the list a second time.
                ignoreNextTap = true;
            };

            // Have to override toggle button with our own tap, so we can ignore the tap
            // after a long drag, which treats the drag as the tap too since we override the PanGestureRecognizer too.
            ATMListHeader.Tapped += (s, e) =>
            {
                if (ignoreNextTap)
                {
                    ignoreNextTap = false;
                    return;
                }

                // Recorded before the atmListCanExpand check, so taps that change nothing are
                // tracked too. AfterTapListExpanded is the expected result, not a read-back.
                Events.ATMList_Tapped.Track(new Dictionary<string, string>
                {
                    { "BeforeTapListExpanded", this.AtmListFrameActive.ToString() },
                    { "AbleToExpand", this.atmListCanExpand.ToString() },
                    { "AfterTapListExpanded", (this.atmListCanExpand ? !this.AtmListFrameActive : this.AtmListFrameActive).ToString() },
                });

                if (!atmListCanExpand)
                {
                    return;
                }

                if (AtmListFrameActive)
                {
                    this.HideAtmListFrame();
                    AndroidAccessibility.SendAnnouncementEvent(this.ATMList, "ATM list collapsed");
                }
                else
                {
                    this.ShowAtmListFrame();
                    AndroidAccessibility.SendAnnouncementEvent(this.ATMList, "ATM list expanded");
                }
            };

            MainData.AdvancedSearchViewModel.ViewModelUpdated += async (s, e) =>
            {
                await AdvancedSearchViewModel_ViewModelUpdated(s, e).ConfigureAwait(false);
            };
        }
    }
}
