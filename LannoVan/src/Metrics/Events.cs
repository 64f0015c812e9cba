/*
 * Names for metric events, grouped by prefix into areas such as the map, ATM list, search box, ATM
 * detail, favourites, settings and geofencing.
 */
namespace LannoVan.Metrics
{
	public enum Events
	{
		/// <summary>
		/// Members have no explicit values, so each takes its position from zero, and inserting a
		/// member shifts every later value.
		/// </summary>
		SearchForAtmsHereButton_Tapped,
		UserLocationButton_Tapped,
		ATMList_Dragged,
		ATMList_Tapped,
		ATMList_Opened,
		ATMList_Closed,
		ATMList_Item_Tapped,
		SearchBox_Focused,
		SearchBox_Unfocused,
		SearchBox_Searched,
		AutocompleteSuggestion_Tapped,
		MenuButton_Tapped,
		Menu_Hidden,
		Menu_Shown,
		SearchFilter_Enabled,
		SearchFilter_Disabled,
		Search_Completed,
		Search_Refreshing,
		Search_FailedNoInternetModal,
		Search_NoMatchingLocationModal,
		Search_UnableToFindLocationModal,
		Search_FailedModal,
		BankSearchFilter_SelectedAll,
		BankSearchFilter_DeselectedAll,
		BankSearchFilter_SomeSelected,
		Map_ATMPin_Tapped,
		Map_Tapped,
		ATMDetail_FavouriteButton_Tapped,
		ATMDetail_DirectionsButton_Tapped,
		ATMDetail_Directions,
		ATMDetail_FeedbackButton_Tapped,
		ATMDetail_Opened,
		ATMDetail_Closed,
		AdviceGuidance_Opened,
		AdviceGuidance_Closed,
		AboutLink_Opened,
		AboutLink_Closed,
		Feedback_Opened,
		Feedback_Submitted,
		Feedback_Closed,
		FavouriteATM_Added,
		FavouriteATM_Removed,
		FavouriteATM_LimitReachedModal,
		Settings_FavouriteATMAlerts_Enabled,
		Settings_FavouriteATMAlerts_Disabled,
		Settings_UseGoogleMapsOnIos_Enabled,
		Settings_UseGoogleMapsOnIos_Disabled,
		Settings_Distance_Kilometers,
		Settings_Distance_Miles,
		Geofence_Entered,
		Geofence_Notified,
		/// <summary>
		/// The only member whose name includes a platform prefix.
		/// </summary>
		Android_BackButtonPressed
	}
}
