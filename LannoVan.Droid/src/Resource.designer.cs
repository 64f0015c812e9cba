#pragma warning disable 1591

namespace LannoVan.Droid {
    
    
    public partial class Resource {

        public partial class Drawable
        {
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
            
            public const int atm_charge = 2131230720;
            
            public const int atm_ct_charge = 2131230721;
            
            public const int atm_ct_no_charge = 2131230722;
            
            public const int atm_deposit = 2131230723;
            
            public const int atm_deposit_charge = 2131230724;
            
            public const int atm_deposit_no_charge = 2131230725;
            
            public const int atm_heading_pointer = 2131230726;
            
            public const int atm_no_charge = 2131230727;
            
            public const int audio = 2131230728;
            
            public const int balance = 2131230729;
            
            public const int banking_hubs_icon = 2131230730;
            
            public const int cashback_at_till = 2131230731;
            
            public const int coins_filter = 2131230732;
            
            public const int details_down_arrow = 2131230733;
            
            public const int details_up_arrow = 2131230734;
            
            public const int favouritefilled = 2131230735;
            
            public const int favouriteunfilled = 2131230736;
            
            public const int fivers = 2131230737;
            
            public const int hamburger_menu = 2131230738;
            
            public const int hearing_loop = 2131230739;
            
            public const int icon = 2131230740;
            
            public const int jalmelio_cashback_point_icon = 2131230741;
            
            public const int link = 2131230742;
            
            public const int map_pin_person = 2131230743;
            
            public const int notes_filter = 2131230744;
            
            public const int notification = 2131230745;
            
            public const int ob0 = 2131230746;
            
            public const int ob1 = 2131230747;
            
            public const int ob1_simple = 2131230748;
            
            public const int ob2 = 2131230749;
            
            public const int ob3 = 2131230750;
            
            public const int ob4 = 2131230751;
            
            public const int pin = 2131230752;
            
            public const int post_office = 2131230753;
            
            public const int post_office_logo = 2131230754;
            
            public const int someone_to_help = 2131230755;
            
            public const int step_free = 2131230756;
            
            public const int tick = 2131230757;
            
            public const int userlocationactive = 2131230758;
            
            public const int userlocationinactive = 2131230759;
            
            public const int wheelchair = 2131230760;
        }
    }
}
#pragma warning restore 1591
