/*
 * Central table of the string keys and values used by the analytics code: segment and property key
 * names, event categories, actions and a few fixed property values. QBAnalyticsEvent,
 * QBAnalyticsUser and QBAnalyticsCommonProperties write dictionary entries under these keys. The
 * tracker serializes those dictionaries to JSON, so these strings become field names and values in
 * the tracked payload, and changing one changes what the receiving page gets. The fields are
 * static readonly rather than const, so they cannot serve as switch case labels.
 */
namespace Intuit.FenriVex.QBOWinClient.Features.Analytics
{
    /// <summary>
    /// Acts as a store house for all Event names to track for simba project
    /// QBD Analytic Event is used instead of the generic to avoid conflict with the namespace 
    /// in mixpanel frame work
    /// </summary>
    public static class QBDAnalyticsEvent
    {
        //Global Segments Key's Definition
        public static readonly string SEGMENT_ACTION_KEY = "action";
        /// <summary>
        /// The action and category keys each appear twice in an event: as top-level entries from
        /// QBAnalyticsEvent.GetDictionary, and inside the segments dictionary through that class's
        /// property setters.
        /// </summary>
        public static readonly string SEGMENT_CATEGORY_KEY = "category";
        public static readonly string SEGMENT_MENU_ITEM_KEY = "menuItem";
        public static readonly string SEGMENT_FEATURE_KEY = "feature";
        public static readonly string SEGMENT_SIGNED_IN = "signedIn";
        /// <summary>
        /// Key under which QBAnalyticsEvent.GetDictionary nests the whole segments dictionary.
        /// </summary>
        public static readonly string SEGMENT_SEGMENT = "segments";
        public static readonly string SEGMENT_AUTO_LOGIN_KEY = "auto_login";
        public static readonly string SEGMENT_SKU_KEY = "SKU";
        public static readonly string SEGMENT_PRODUCT_VERSION_KEY = "version";
        public static readonly string SEGMENT_IS_ADMIN_USER = "isAdmin";
        
        //Generic Event Categories
        public static readonly string CATEGORY_SHORTCUT = "Shortcut";
        /// <summary>
        /// Categories are passed with an action to QBAnalyticsWebTracker.TrackEvent. It drops an
        /// event whose category is empty, while an empty action is allowed.
        /// </summary>
        public static readonly string CATEGORY_MENU_ITEM = "MenuItem";

        //Common values are used for action
        public static readonly string ACTION_ITEM_SELECTED = "ItemSelected";
        public static readonly string ACTION_LOGIN_SHOWN = "LoginShown";
        public static readonly string ACTION_LOGINSUCCESSFUL = "LoginSuccessful";
        public static readonly string ACTION_APPCLOSED = "AppClosed";
        public static readonly string ACTION_APPSIGNOUT = "AppSignOut";
        public static readonly string ACTION_APPSIGNIN = "AppSignIn";
        public static readonly string ACTION_SIGN_IN_BTN_CLICKED = "SignInButtonClicked";

        /// <summary>
        /// The segment, action and category for the data-center switch share one string, so the
        /// same text can appear under several keys of one event.
        /// </summary>
        public static readonly string SEGMENT_DATA_CENTER_SWITCH = "DataCenterSwitch";
        public static readonly string ACTION_DATA_CENTER_SWITCH = "DataCenterSwitch";
        public static readonly string CATEGORY_DATA_CENTER_SWITCH = "DataCenterSwitch";
        public static readonly string PROP_LVDC_DATA_CENTER = "LVDC";
        public static readonly string PROP_QDC_DATA_CENTER = "QDC";
        public static readonly string PROP_ISPAYROLL = "IsPayroll";
        public static readonly string PROP_ISACCOUNTANT = "IsAccountant";
        public static readonly string PROP_SKU_TYPE = "SkuType";
        public static readonly string SKU_TYPE_PLUS = "Plus";
        public static readonly string SKU_TYPE_BASIC = "Basic";
        public static readonly string SKU_TYPE_SIMPLESTART = "SimpleStart";





        //User Login
        public static readonly string CATEGORY_LOGIN = "Login";
        public static readonly string ACTION_SWITCH_COMPANY = "SwitchCompany";
        public static readonly string ACTION_COMPANY_SELECTED = "CompanySelected";
        public static readonly string TOTAL_TIME_SPENT = "TotalTimeSpent";

        // System Property Common to all Events
        public static readonly string CATEGORY_CACHING = "Caching";
        /// <summary>
        /// The OS name, version, platform, bits and dpi keys are filled once when
        /// QBAnalyticsCommonProperties loads. The four memory keys and Locale are rewritten on each
        /// of its GetDictionary calls.
        /// </summary>
        public static readonly string PROP_OS_FULL_NAME = "OSName";
        public static readonly string PROP_OS_VERSION = "OSVersion";
        public static readonly string PROP_OS_PLATFORM = "OSPlatform";
        public static readonly string PROP_CPU = "CPU";
        public static readonly string PROP_TotalPhysicalMemory = "TotalPhysicalMemory";
        public static readonly string PROP_AvailablePhysicalMemory = "AvailablePhysicalMemory";
        public static readonly string PROP_TotalVirtualMemory = "TotalVirtualMemory";
        public static readonly string PROP_AvailableVirtualMemory = "AvailableVirtualMemory";
        public static readonly string PROP_BITS = "bits";
        public static readonly string PROP_DPI = "dpi";
        /// <summary>
        /// Written by QBAnalyticsEvent's TimeStamp setter, which the tracker feeds whole seconds
        /// since the Unix epoch. A timestamp of 0 is left out of the top level.
        /// </summary>
        public static readonly string PROP_TIMESTAMP = "timestamp";
        public static readonly string PROP_LOCALE = "Locale";

        // User Property Common to all Events
        public static readonly string SEGMENT_COMPANY_ID_KEY = "company_id";
        public static readonly string SEGMENT_REALM_ID_KEY = "realmId";
        /// <summary>
        /// QBAnalyticsUser lowercases the user id before storing it under this key, so "ABC" and
        /// "abc" report alike. The tracker sends its user-tracking call only when both this key and
        /// realmId are present.
        /// </summary>
        public static readonly string SEGMENT_USER_ID_KEY = "userId";
        public static readonly string SEGMENT_LOGIN_USER_ID_KEY = "loginId";
        public static readonly string CATEGORY_APPSTART = "AppStart";
        public static readonly string ACTION_APP_STARTED_LAUNCH = "AppLaunched";

        public static readonly string ACTION_APP_STARTED_QV_NOTIFICATION = "AppStartedQuickviewNotification";
        public static readonly string ACTION_APP_STARTED_QV_MENU = "AppStartedQuickviewMenu";
        public static readonly string ACTION_APP_MAY_HAVE_CRASHED = "AppMayHaveCrashed";

        public static readonly string CATEGORY_TOOLBAR = "Toolbar";
        public static readonly string ACTION_GO_BACK_CLICK = "GoBack";
        public static readonly string ACTION_SAVE_NEW_FAVORITE_CLICK = "SaveNewFavorite_Click";
        public static readonly string ACTION_GO_FORWARD_CLICK = "GoForward";
        public static readonly string ACTION_REFRESH = "Refresh";
        public static readonly string ACTION_FULL_SCREEN_ENABLED = "FullScreenEnabled";
        public static readonly string ACTION_FULL_SCREEN_DISABLED = "FullScreenDisabled";
        public static readonly string ACTION_CHANGE_COMPANY = "ChangeCompany";
        public static readonly string ACTION_HELP_CLICK = "Help";

        //User Feedback 
        public static readonly string CATEGORY_FEEDBACK = "Feedback";
        public static readonly string ACTION_FEEDBACK_CLICK = "Feedback_Click";
        public static readonly string ACTION_SHOWN = "Shown";
        public static readonly string ACTION_FEEDBACKSENT = "FeedbackSent";

        //CreateCompany Button
        public static readonly string CATEGORY_CREATECOMPANY = "CreateCompany";
        public static readonly string ACTION_CREATE_COMPANY_CLICK = "CreateCompany_Click";
        public static readonly string ACTION_COMPANY_CREATED = "CompanyCreated";

        // Realm Selection Screen
        public static readonly string CATEGORY_REALM_SELECTION_SCREEN = "RealmSelectionScreen";
        public static readonly string ACTION_BACK_BTN_CLICK = "Back_Button_Click";

        //Favorites
        public static readonly string CATEGORY_FAVORITES = "Favorites";
        public static readonly string ACTION_SAVE_NEW_FAVORITE = "SaveNewFavorite";
        public static readonly string ACTION_REMOVE_FAVORITE = "RemoveFavorite";
        public static readonly string ACTION_RENAME_FAVORITE = "RenameFavorite";
        public static readonly string ACTION_SELECT_FAVORITE = "SelectFavorite";
        public static readonly string SEGMENT_FAVORITE_URL = "FavoriteUrl";

        public static readonly string CATEGORY_ERROR = "Error";
        public static readonly string ACTION_UNKNOWN_ERROR = "UnknownError";
        public static readonly string ACTION_HYDRATION_ERROR = "HydrationError";
        public static readonly string PROP_ERROR_MESSAGE = "ErrorMessage";
    }
}
