// Resource ids of the app's resources (Resources/), aapt-style, as Xamarin.Android generates them.
// Made from the files under Resources/: a name added there is added here with the next id.
[assembly: Android.Runtime.ResourceDesigner("DorneLio.Droid.Resource", IsApplication = true)]

namespace DorneLio.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int abc_ic_ab_back_material = 0x7f020000;
            public const int baseline_add_black_48 = 0x7f020001;
            public const int baseline_add_white_48 = 0x7f020002;
            public const int baseline_delete_outline_black_48 = 0x7f020003;
            public const int baseline_delete_outline_white_48 = 0x7f020004;
            public const int baseline_mobile_friendly_48 = 0x7f020005;
            public const int ic_bluetooth = 0x7f020006;
            public const int ic_cross = 0x7f020007;
            public const int ic_hamburger_menu_dark = 0x7f020008;
            public const int ic_hamburger_menu_light = 0x7f020009;
            public const int ic_key = 0x7f02000a;
            public const int ic_launcher = 0x7f02000b;
            public const int ic_notification = 0x7f02000c;
            public const int ic_restart_ble = 0x7f02000d;
            public const int ic_settings = 0x7f02000e;
            public const int ic_stop = 0x7f02000f;
            public const int ic_timeout = 0x7f020010;
            public const int ic_whitetick = 0x7f020011;
            public const int key_prob_hand_wind_blue = 0x7f020012;
            public const int key_prob_hand_wind_blue_light = 0x7f020013;
            public const int key_prob_hand_wind_green = 0x7f020014;
            public const int key_prob_hand_wind_green_light = 0x7f020015;
            public const int key_prob_hand_wind_greyed = 0x7f020016;
            public const int key_prob_hand_wind_greyed_light = 0x7f020017;
            public const int key_prob_hand_wind_red = 0x7f020018;
            public const int key_prob_hand_wind_red_light = 0x7f020019;
            public const int key_prob_hand_wind_skin = 0x7f02001a;
            public const int key_prob_hand_wind_skin_light = 0x7f02001b;
            public const int rounded_text_wrapper_dark = 0x7f02001c;
            public const int rounded_text_wrapper_light = 0x7f02001d;
            public const int zalleren_icon = 0x7f02001e;
            public const int zalleren_icon_white = 0x7f02001f;
            public const int zalleren_universal_pattern_full = 0x7f020020;
            public const int zalleren_universal_pattern_lightest = 0x7f020021;
        }

        public partial class Id
        {
            public const int AboutBarButton = 0x7f050000;
            public const int HomeRecyclableList = 0x7f050001;
            public const int HomeRootLayout = 0x7f050002;
            public const int ManualVersionTextView = 0x7f050003;
            public const int SettingsRecyclableList = 0x7f050004;
            public const int closebutton = 0x7f050005;
            public const int frameLayout = 0x7f050006;
            public const int handOffOnImageView = 0x7f050007;
            public const int hexInput1 = 0x7f050008;
            public const int hexInput2 = 0x7f050009;
            public const int hexInput3 = 0x7f05000a;
            public const int hexInput4 = 0x7f05000b;
            public const int hexInput5 = 0x7f05000c;
            public const int hexKeypadPanel = 0x7f05000d;
            public const int hexKeypadView = 0x7f05000e;
            public const int imageview1 = 0x7f05000f;
            public const int imageview2 = 0x7f050010;
            public const int imageview3 = 0x7f050011;
            public const int imageview4 = 0x7f050012;
            public const int imageview5 = 0x7f050013;
            public const int logoMark = 0x7f050014;
            public const int longPrompt = 0x7f050015;
            public const int nextbutton = 0x7f050016;
            public const int progUpdate = 0x7f050017;
            public const int radiolayout = 0x7f050018;
            public const int regCompleteFirstPanel = 0x7f050019;
            public const int regCompleteInnerPanel = 0x7f05001a;
            public const int regCompleteLayout = 0x7f05001b;
            public const int regCompleteSecondPanel = 0x7f05001c;
            public const int regProgressLayout = 0x7f05001d;
            public const int regPromptLayout = 0x7f05001e;
            public const int serviceArmInd = 0x7f05001f;
            public const int serviceItemSelected = 0x7f050020;
            public const int serviceName = 0x7f050021;
            public const int settings_card_item_view = 0x7f050022;
            public const int settings_item_action_button = 0x7f050023;
            public const int settings_item_action_credential = 0x7f050024;
            public const int settings_item_action_switch = 0x7f050025;
            public const int settings_item_description = 0x7f050026;
            public const int settings_outer_layout = 0x7f050027;
            public const int submitbutton = 0x7f050028;
            public const int welcometext = 0x7f050029;
        }

        public partial class Layout
        {
            public const int HomeActivityView = 0x7f030000;
            public const int ServiceItemsCardView = 0x7f030001;
            public const int SettingsActivityView = 0x7f030002;
            public const int SettingsCardView = 0x7f030003;
            public const int emailentrylayout = 0x7f030004;
            public const int registrationcompletelayout = 0x7f030005;
            public const int registrationinprogresslayout = 0x7f030006;
            public const int welcomemainviewlayout = 0x7f030007;
        }

        public partial class Menu
        {
            public const int HomeMenu = 0x7f070000;
        }

        public partial class String
        {
            public const int ManualStatusBarColour = 0x7f060000;
            public const int P10ErrorInvalidCredential = 0x7f060001;
            public const int P10RegistrationResponseDuplicate = 0x7f060002;
            public const int P10RegistrationResponseGarbled = 0x7f060003;
            public const int P10RegistrationResponseNoNetwork = 0x7f060004;
            public const int P10RegistrationResponseServerDown = 0x7f060005;
            public const int SettingsBleBackground = 0x7f060006;
            public const int SettingsCredentialSectionHead = 0x7f060007;
            public const int SettingsSmartphoneBleCredential = 0x7f060008;
            public const int SettingsTitle = 0x7f060009;
            public const int StatusBarColour = 0x7f06000a;
            public const int TransferCredentialLabel = 0x7f06000b;
            public const int actionbar_entercredential = 0x7f06000c;
            public const int app_name = 0x7f06000d;
            public const int app_section_heading = 0x7f06000e;
            public const int appearance_section_content = 0x7f06000f;
            public const int auth_check_phone_description = 0x7f060010;
            public const int auth_check_phone_title = 0x7f060011;
            public const int close = 0x7f060012;
            public const int error_generic = 0x7f060013;
            public const int longPrompt = 0x7f060014;
            public const int next = 0x7f060015;
            public const int ok = 0x7f060016;
            public const int p10_service_body_AccessDenied = 0x7f060017;
            public const int p10_service_body_AccessGranted = 0x7f060018;
            public const int p10_service_body_AccessTimedOut = 0x7f060019;
            public const int p10_service_body_AuthenticationFailed = 0x7f06001a;
            public const int p10_service_body_AuthenticationRequired = 0x7f06001b;
            public const int p10_service_body_AuthenticationSucceeded = 0x7f06001c;
            public const int p10_service_body_BluetoothOff = 0x7f06001d;
            public const int p10_service_body_Connecting = 0x7f06001e;
            public const int p10_service_body_Ready = 0x7f06001f;
            public const int p10_service_body_SetScreenLock = 0x7f060020;
            public const int p10_service_button_AccessDenied = 0x7f060021;
            public const int p10_service_button_AccessGranted = 0x7f060022;
            public const int p10_service_button_AccessTimedOut = 0x7f060023;
            public const int p10_service_button_AuthenticationFailed = 0x7f060024;
            public const int p10_service_button_AuthenticationRequired = 0x7f060025;
            public const int p10_service_button_AuthenticationSucceeded = 0x7f060026;
            public const int p10_service_button_BluetoothOff = 0x7f060027;
            public const int p10_service_button_Connecting = 0x7f060028;
            public const int p10_service_button_Ready = 0x7f060029;
            public const int p10_service_button_SetScreenLock = 0x7f06002a;
            public const int p10_service_header_AccessDenied = 0x7f06002b;
            public const int p10_service_header_AccessGranted = 0x7f06002c;
            public const int p10_service_header_AccessTimedOut = 0x7f06002d;
            public const int p10_service_header_AuthenticationFailed = 0x7f06002e;
            public const int p10_service_header_AuthenticationRequired = 0x7f06002f;
            public const int p10_service_header_AuthenticationSucceeded = 0x7f060030;
            public const int p10_service_header_BluetoothOff = 0x7f060031;
            public const int p10_service_header_Connecting = 0x7f060032;
            public const int p10_service_header_Ready = 0x7f060033;
            public const int p10_service_header_SetScreenLock = 0x7f060034;
            public const int policy_section_content = 0x7f060035;
            public const int privacy_policy_content = 0x7f060036;
            public const int privacy_policy_heading = 0x7f060037;
            public const int progupdatetext = 0x7f060038;
            public const int regCompleteMsg = 0x7f060039;
            public const int regCompleteSecondPanelGuidance = 0x7f06003a;
            public const int regCompleteSecondPanelIntro = 0x7f06003b;
            public const int register = 0x7f06003c;
            public const int registration_menu_title = 0x7f06003d;
            public const int serviceNotificationContent1 = 0x7f06003e;
            public const int serviceNotificationTitle = 0x7f06003f;
            public const int serviceRestartButtonName = 0x7f060040;
            public const int serviceStopButtonName = 0x7f060041;
            public const int settings_delete_body = 0x7f060042;
            public const int settings_delete_btn_id = 0x7f060043;
            public const int settings_delete_cancel_id = 0x7f060044;
            public const int settings_delete_title = 0x7f060045;
            public const int short_name = 0x7f060046;
            public const int welcometext1 = 0x7f060047;
            public const int welcometext2 = 0x7f060048;
        }

        public partial class Xml
        {
            public const int keypad = 0x7f080000;
        }
    }
}
