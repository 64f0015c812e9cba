/*
 * Wires the map page's ATM list panel and small page events: layout constants and map extents,
 * list and detail templates, handlers that clear list selection or forward to other MapPage
 * methods, and a nested gesture class. The ATM list frame moves vertically via TranslationY, kept
 * between -ATMListHeaderHeight (collapsed, header showing) and -frame.Height (fully open). A pan
 * drags the frame, and on completion the drag fraction and last direction decide whether Owner
 * shows or hides the list. A metric records the result, and the tap that follows the drag is
 * swallowed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FFImageLoading.Forms;
using LannoVan.Api.Entities;
using LannoVan.Controls;
using LannoVan.Controls.Details;
using LannoVan.Controls.List;
using LannoVan.Database;
using LannoVan.Helpers;
using LannoVan.Metrics;
using LannoVan.Models;
using LannoVan.Resx;
using LannoVan.ViewModels;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan
{
	public partial class MapPage : ContentPage
	{
		public static readonly double ATMListHeaderHeight = 60;
		/// <summary>
		/// Collapsed resting position, also the upper clamp for dragging, so at least the header
		/// stays on screen.
		/// </summary>
		public static readonly double ATMListHeaderTranslationY = -ATMListHeaderHeight;
		public static readonly double InitialisationLocationAccuracyMax = 250;

		/// <summary>
		/// A 400 km radius around a fixed centre; OuterUkExtent is a box six degrees of latitude by
		/// 5.5 of longitude.
		/// </summary>
		public static MapSpan UkExtent = MapSpan.FromCenterAndRadius(new Position(53.5871, -2.6185), Distance.FromKilometers(400));
		public static MapSpan OuterUkExtent = new MapSpan(new Position(55, -3.5), 6, 5.5);

		private readonly DataTemplate atmCellTemplate = new DataTemplate(() => new AtmViewCell());
		private readonly DataTemplate postOfficeCellTemplate = new DataTemplate(() => new PostOfficeViewCell());
		private readonly DataTemplate atmDetailTemplate = new DataTemplate(() => new AtmDetail());
		private readonly DataTemplate postOfficeDetailTemplate = new DataTemplate(() => new PostOfficeDetail());

		private void OnMasterIsPresentedChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("IsPresented");
		}

		private void SearchSuggestions_ItemSelected(object s, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
			// Clearing selection lets the same row fire ItemSelected again when tapped next time.
			SearchSuggestions.SelectedItem = null;
		}

		private void OnHideLocationDetailFrameRequested(object s, EventArgs e)
		{
			HideLocationDetailFrame();
		}

		private void ATMList_ItemSelected(object s, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
			ATMList.SelectedItem = null;
		}

		private void OnUserPositionPropertyChanged(object s, PropertyChangedEventArgs e)
		{
			UpdateUserLastPositionInViewModels();
		}

		private static void OnPositionError(object s, PositionErrorEventArgs e)
		{
		}

		private static void OnAtmListPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			DebugHelpers.L("atmlist propchange on {0}", new object[] { e.PropertyName });
		}

		/// <summary>
		/// Holds drag state across pan events: startTranslationY is the frame position when the pan
		/// began, lastTotalY the latest pan offset (its sign gives drag direction), and
		/// ignoreNextTap stops a drag's closing tap from toggling the list.
		/// </summary>
		private sealed class AtmListGestures
		{
			public MapPage Owner;
			public double startTranslationY;
			public double lastTotalY;
			public bool ignoreNextTap;

			public void OnPanUpdated(object s, Xamarin.Forms.PanUpdatedEventArgs ea)
			{
				var frame = Owner.ATMListFrame;

				if (!Owner.atmListCanExpand)
				{
					// With expansion disabled the frame is pinned to the collapsed position and
					// any pan is ignored.
					frame.TranslationY = startTranslationY = ATMListHeaderTranslationY;
					return;
				}

				if (ea.StatusType == GestureStatus.Started)
				{
					startTranslationY = frame.TranslationY;
					lastTotalY = 0;
				}
				else if (ea.StatusType == GestureStatus.Running)
				{
					// On Android, TotalY is added to the current translation on each update;
					// elsewhere it is added to the position captured at Started.
					if (Device.RuntimePlatform == Device.Android)
					{
						frame.TranslationY = frame.TranslationY + ea.TotalY;
					}
					else
					{
						frame.TranslationY = startTranslationY + ea.TotalY;
					}
					lastTotalY = ea.TotalY;
				}

				// Clamp to [-Height, -60 header]; e.g. Height 560 allows -560 to -60.
				if (frame.TranslationY > ATMListHeaderTranslationY)
				{
					frame.TranslationY = ATMListHeaderTranslationY;
				}
				else if (frame.TranslationY < -frame.Height)
				{
					frame.TranslationY = -frame.Height;
				}

				if (ea.StatusType == GestureStatus.Completed)
				{
					// Fraction of the scrollable range revealed: Height 560 and TranslationY -310
					// gives -(-310+60)/(560-60) = 0.5.
					double draggedMultiplier = -(frame.TranslationY + ATMListHeaderHeight) / (frame.Height - ATMListHeaderHeight);
					bool wasExpanded = Owner.AtmListFrameActive;

					if (!Owner.AtmListFrameActive)
					{
						// From collapsed, opens if the last move wasn't downward and over 10% is
						// revealed; with 0.5 it opens.
						if (!(lastTotalY > 0) && draggedMultiplier > 0.1)
						{
							Owner.ShowAtmListFrame();
						}
						else
						{
							Owner.HideAtmListFrame();
						}
					}
					else if (!(lastTotalY < 0) && draggedMultiplier < 0.9)
					{
						Owner.HideAtmListFrame();
					}
					else
					{
						Owner.ShowAtmListFrame();
					}

					MetricExtensions.Track(Events.ATMList_Dragged,
						new Dictionary<string, string>
						{
							{ "BeforeDragListExpanded", wasExpanded.ToString() },
							{ "AfterDragListExpanded", Owner.AtmListFrameActive.ToString() }
						},
						new Dictionary<string, double>
						{
							{ "DraggedMultiplier", draggedMultiplier }
						});

					// Set so OnTapped skips the tap some platforms raise at the end of a drag.
					ignoreNextTap = true;
					return;
				}

				// Runs for Started and Running, so lastTotalY mirrors the newest offset before
				// Completed reads it.
				lastTotalY = ea.TotalY;
			}

			public void OnTapped(object s, EventArgs e)
			{
				if (ignoreNextTap)
				{
					ignoreNextTap = false;
					return;
				}

				MetricExtensions.Track(Events.ATMList_Tapped,
					new Dictionary<string, string>
					{
						{ "BeforeTapListExpanded", Owner.AtmListFrameActive.ToString() },
						{ "AbleToExpand", Owner.atmListCanExpand.ToString() },
						{ "AfterTapListExpanded", (Owner.atmListCanExpand ? !Owner.AtmListFrameActive : Owner.AtmListFrameActive).ToString() }
					});

				if (!Owner.atmListCanExpand)
				{
					return;
				}

				if (Owner.AtmListFrameActive)
				{
					Owner.HideAtmListFrame();
					AndroidAccessibility.SendAnnouncementEvent(Owner.ATMList, "ATM list collapsed");
					return;
				}

				Owner.ShowAtmListFrame();
				AndroidAccessibility.SendAnnouncementEvent(Owner.ATMList, "ATM list expanded");
			}
		}
	}
}
