/*
 * Builds the vertical drag behaviour for the location detail frame and creates list item view
 * models for locations. The pan handler keeps the frame's TranslationY between -vm.Height (fully
 * raised) and 0. On release it either hides the frame or animates it fully open. It reads and
 * changes page state shared with the rest of MapPage: LocationDetailFrame,
 * locationDetailFrameActive and locationDetailFrameOriginator.
 */
using System;
using System.Collections.Generic;

using LannoVan.Core.Api.Entities;
using LannoVan.Core.Controls.Details;
using LannoVan.Core.Maps;
using LannoVan.Core.Utilities;
using LannoVan.Core.ViewModels;
using LannoVan.Core.ViewModels.Details;
using FFImageLoading;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.Core {
    public partial class MapPage : ContentPage {
        public PanGestureRecognizer BuildLocationDetailPanGestureRecognizer(LocationDetailViewModel vm) {
            PanGestureRecognizer panGesture = new PanGestureRecognizer();

            // The handler captures these two locals, so they carry over from one pan event to the
            // next for this recognizer.
            double startTranslationY = LocationDetailFrame.TranslationY;

            double lastTotalY = 0;

            panGesture.PanUpdated += async (s, ea) => {
                // While the frame is inactive, any pan only resets it to 0.
                if (!locationDetailFrameActive) {
                    LocationDetailFrame.TranslationY = 0;
                    return;
                }

                if (ea.StatusType == GestureStatus.Started) {
                    startTranslationY = LocationDetailFrame.TranslationY;
                    lastTotalY = 0;
                }
                else if (ea.StatusType == GestureStatus.Running) {
                    //move motion seems to be broken on android, so we use relative movement instead of absolute
                    if (Device.RuntimePlatform == Device.Android) {
                        // On Android, TotalY is added to the current translation on every update
                        // rather than to the value from when the gesture started.
                        LocationDetailFrame.TranslationY = LocationDetailFrame.TranslationY + ea.TotalY;
                    }
                    else {
                        LocationDetailFrame.TranslationY = startTranslationY + ea.TotalY;
                    }
                    lastTotalY = ea.TotalY;
                }

                const double buffer = 0;

                // Clamps the translation to the range from -vm.Height to 0.
                if (LocationDetailFrame.TranslationY > buffer) {
                    LocationDetailFrame.TranslationY = buffer;
                }
                else if (LocationDetailFrame.TranslationY < -vm.Height) {
                    LocationDetailFrame.TranslationY = -vm.Height;
                }

                if (ea.StatusType == GestureStatus.Completed) {
                    // Fraction raised, e.g. Height 400 and TranslationY -300 give 0.75.
                    var dragged = (-LocationDetailFrame.TranslationY / vm.Height);

                    var draggedInOppositeDirection = lastTotalY < 0;

                    // The frame hides when the last movement was downward and it is under 90%
                    // raised; an upward last movement snaps it open.
                    if ((!draggedInOppositeDirection) && (dragged < 0.9)) {

                        HideLocationDetailFrame();

                        if(locationDetailFrameOriginator == LocationDetailOriginator.List) {
                            ShowAtmListFrame();
                        }
                    }
                    else {
                        // The duration shrinks with the distance left: at 0.75 raised, it uses a
                        // quarter of AnimationDurationUpwardMotion.
                        await LocationDetailFrame.TranslateTo(0, -vm.Height, Convert.ToUInt32((1 - dragged) * AnimationDurationUpwardMotion), AnimationEasingUpward)
                       .ConfigureAwait(false);
                    }
                }
                else {
                    lastTotalY = ea.TotalY;
                }
            };

            return panGesture;
        }

        public LocationListItemViewModel CreateListViewModel(LocationBase atm) {
            return new LocationListItemViewModel(atm, userLastPosition, MainMap.UserHeading, settingsViewModel, locationImageResolver);
        }
    }
}
