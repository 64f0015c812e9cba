/*
 * Names the metric events the app can record, grouped by blank lines into map buttons, the ATM
 * list, the search box, the menu and filters, search results, bank filters, the map and ATM
 * detail, information pages, feedback, favourites, settings, geofencing and the Android back
 * button.
 */
namespace LannoVan.Core.Metrics
{
    /// <summary>
    /// Members take implicit integer values from zero in declaration order, so inserting or
    /// reordering members shifts the value of every later member.
    /// </summary>
    public enum Events
    {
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

        /// <summary>
        /// The distance setting is recorded as the unit chosen, not as an enabled and disabled pair
        /// like the settings above.
        /// </summary>
        Settings_Distance_Kilometers,
        Settings_Distance_Miles,

        Geofence_Entered,
        Geofence_Notified,

        Android_BackButtonPressed,
    }
}
