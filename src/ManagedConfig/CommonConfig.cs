/*
 * Exposes the application's common settings as typed properties over a shared key-value store
 * obtained from Config.Instance. Each setting has one string key constant, one backing field and
 * one property. An instance runs in one of two modes, fixed at construction. In online mode every
 * property get reads the store and every set writes it. In offline mode the constructor copies the
 * store into the fields once, sets change only the fields, and SaveToConfig writes them all back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using System.Windows.Interop;

using Utils;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;
using System.Collections.Concurrent;
using log4net;
using System.Windows.Threading;
using System.Runtime.Remoting.Lifetime;
using System.Text;
using System.Security.Cryptography;
using System.Net.Mail;
using Tormera;
using fastJSON;

namespace ManagedConfig
{
    /// <summary>
    /// Each of the 61 settings appears in seven places: its key constant, its backing field, its
    /// Register and AddMyKey pair, its property, its line in LoadFromConfig, its line in
    /// SaveToConfig and its default in ResetToDefaults. Adding or renaming a setting means editing
    /// all seven. If a setting is missing from LoadFromConfig, it keeps its type default (null, 0
    /// or false) in offline mode. If it is missing from SaveToConfig, an offline instance never
    /// writes it back.
    /// </summary>
    public class CommonConfig
    {
        /// <summary>
        /// The shared instance is assigned only by the static constructor, and the private setter
        /// stops outside code from replacing it. The public constructor can still create further
        /// instances, each with its own mode, field cache and mySections set.
        /// </summary>
        public static CommonConfig Instance { get; private set; }
        /// <summary>
        /// Runs once, before any static member is first read or any instance is first created, so
        /// Instance is already set when any code first reads it.
        /// </summary>
        static CommonConfig ()
        {
            // Passing true makes the shared instance online, so its constructor skips
            // LoadFromConfig and nothing is read from the store here. Values are fetched only when
            // a property is read. Config.Instance is captured into the config field at this
            // moment, and the shared instance keeps that object for its whole life.
            Instance = new CommonConfig(true);
        }

        #region [Keys]
        /// <summary>
        /// Each constant is the full key under which its setting lives in the store. Register,
        /// AddMyKey, the property, LoadFromConfig and SaveToConfig all use the same string.
        /// Changing the text makes every one of them address a different entry, so previously
        /// stored values stop showing up. The keys from here down to LastUsedExportItem begin with
        /// USER.
        /// </summary>
        public const string key_Language = "USER.Common.Language";
        public const string key_AnonymousLoginUsername = "USER.Common.AnonymousLoginUsername";
        public const string key_LoginUsername = "USER.Common.LoginUsername";
        public const string key_LastLoginUsername = "USER.Common.LastLoginUsername";
        public const string key_CurrentSkinName = "USER.Common.CurrentSkinName";
        public const string key_StartTormeraNotifierWithWindows = "USER.Common.StartTormeraNotifierWithWindows";
        public const string key_EtailEmail = "USER.Common.EtailEmail";
        public const string key_EtailName = "USER.Common.EtailName";
        public const string key_ShowCoverPicture = "USER.Common.ShowCoverPicture";
        public const string key_IsRestartInProgress = "USER.Common.IsRestartInProgress";
        public const string key_AppGuiTabView = "USER.Common.AppGuiTabView";
        public const string key_AppFullScreen = "USER.Common.AppFullScreen";
        /// <summary>
        /// AppWidth, AppHeight, AppPositionX and AppPositionY are four separate int keys. All four
        /// are registered with -1 and reset to -1. The other layout ints further down start at 0.
        /// </summary>
        public const string key_AppWidth = "USER.Common.AppWidth";
        public const string key_AppHeight = "USER.Common.AppHeight";
        public const string key_AppPositionX = "USER.Common.AppPositionX";
        public const string key_AppPositionY = "USER.Common.AppPositionY";
        public const string key_AppGuiState = "USER.Common.AppGuiState";
        public const string key_AppGuiLeftButtonsVisible = "USER.Common.AppGuiLeftButtonsVisible";
        public const string key_MinimizeToTray = "USER.Common.MinimizeToTray";
        public const string key_HeightOfTabItemDisplay = "USER.Common.HeightOfTabItemDisplay";
        public const string key_HeightOfMPItemDisplay = "USER.Common.HeightOfMPItemDisplay";
        public const string key_MiniplayerWidth = "USER.Common.MiniplayerWidth";
        /// <summary>
        /// The four ItemDisplayOnlyRect values are stored as independent ints rather than as one
        /// unit. Changing the rectangle takes four property sets, and in online mode each set is
        /// its own store write.
        /// </summary>
        public const string key_ItemDisplayOnlyRectLeft = "USER.Common.ItemDisplayOnlyRectLeft";
        public const string key_ItemDisplayOnlyRectTop = "USER.Common.ItemDisplayOnlyRectTop";
        public const string key_ItemDisplayOnlyRectWidth = "USER.Common.ItemDisplayOnlyRectWidth";
        public const string key_ItemDisplayOnlyRectHeight = "USER.Common.ItemDisplayOnlyRectHeight";
        public const string key_MarketingTormeraNotifier = "USER.Common.MarketingTormeraNotifier";
        public const string key_MarketingTormeraStartEnd = "USER.Common.MarketingTormeraStartEnd";
        public const string key_MarketingTormeraFooter = "USER.Common.MarketingTormeraFooter";
        public const string key_ZoomFactor = "USER.Common.ZoomFactor";
        /// <summary>
        /// Nine keys share the MessagingTestTool_ name part: five strings (Server, UserName,
        /// Password, AppVersion, LicenseKey), three ints (TormeraView, ProductId, RegistrationType)
        /// and one bool (PollNotifierFlag). Each is a separate store entry like every other
        /// setting.
        /// </summary>
        public const string key_MessagingTestTool_Server = "USER.Common.MessagingTestTool_Server";
        public const string key_MessagingTestTool_UserName = "USER.Common.MessagingTestTool_UserName";
        public const string key_MessagingTestTool_Password = "USER.Common.MessagingTestTool_Password";
        public const string key_MessagingTestTool_AppVersion = "USER.Common.MessagingTestTool_AppVersion";
        public const string key_MessagingTestTool_LicenseKey = "USER.Common.MessagingTestTool_LicenseKey";
        public const string key_MessagingTestTool_TormeraView = "USER.Common.MessagingTestTool_TormeraView";
        public const string key_MessagingTestTool_ProductId = "USER.Common.MessagingTestTool_ProductId";
        public const string key_MessagingTestTool_RegistrationType = "USER.Common.MessagingTestTool_RegistrationType";
        public const string key_MessagingTestTool_PollNotifierFlag = "USER.Common.MessagingTestTool_PollNotifierFlag";
        public const string key_BroadcastViewsCurrentTilesMode = "USER.Common.BroadcastViewsCurrentTilesMode";
        public const string key_LastUsedArtists = "USER.Common.LastUsedArtists";
        /// <summary>
        /// TormeraConcept_Type (int, default -1) and TormeraConcept_Value (string, default empty)
        /// are stored and set independently. Nothing in this class keeps the two consistent with
        /// each other.
        /// </summary>
        public const string key_TormeraConcept_Type = "USER.Common.TormeraConcept_Type";
        public const string key_TormeraConcept_Value = "USER.Common.TormeraConcept_Value";
        public const string key_LastUsedExportItem = "USER.Common.LastUsedExportItem";
        /// <summary>
        /// From here on the keys begin with MACHINE. instead of USER. Because AddMyKey takes the
        /// scope from each key's own text, these keys can add a different entry to mySections than
        /// the USER keys do.
        /// </summary>
        public const string key_ViewServerInsteadOfDiscovery = "MACHINE.Common.ViewServerInsteadOfDiscovery";
        public const string key_MessagingServerInsteadOfBuiltIn = "MACHINE.Common.MessagingServerInsteadOfBuiltIn";
        public const string key_TormeraView = "MACHINE.Common.TormeraView";
        public const string key_ProductExpiredTime = "MACHINE.Common.ProductExpiredTime";
        public const string key_ShowLoginDialogOnAppStart = "MACHINE.Common.ShowLoginDialogOnAppStart";
        public const string key_IsInMessagingTestToolMode = "MACHINE.Common.IsInMessagingTestToolMode";
        public const string key_TormeraNotifierBackupValue = "MACHINE.Common.TormeraNotifierBackupValue";
        public const string key_TormeraEventsNetworkHost = "MACHINE.Common.TormeraEventsNetworkHost";
        public const string key_XmppEncriptionEnabled = "MACHINE.Common.XmppEncriptionEnabled";
        public const string key_DebugSkipCountryUpdateFromServer = "MACHINE.Common.DebugSkipCountryUpdateFromServer";
        public const string key_CountryCodeFromServer = "MACHINE.Common.CountryCodeFromServer";
        public const string key_CountryNameFromServer = "MACHINE.Common.CountryNameFromServer";
        public const string key_LatitudeFromServer = "MACHINE.Common.LatitudeFromServer";
        public const string key_LongitudeFromServer = "MACHINE.Common.LongitudeFromServer";
        public const string key_TormeraDiscoveryServers = "MACHINE.Common.TormeraDiscoveryServers";
        public const string key_TormeraServerEnableEncryption = "MACHINE.Common.TormeraServerEnableEncryption";
        public const string key_ShowDebugInformationMenuItems = "MACHINE.Common.ShowDebugInformationMenuItems";


        /// <summary>
        /// Holds the uppercased scope part of every key this instance registered. Only AddMyKey
        /// adds to it, and only RegisterConfigValues calls AddMyKey. On an instance that has not
        /// run RegisterConfigValues the set is empty, and IsKeyMine returns false for every key.
        /// Being a HashSet, it keeps one entry per distinct scope however many keys share that
        /// scope.
        /// </summary>
        private HashSet<string> mySections = new HashSet<string>();
        
        #endregion [Keys]
        
        #region [Variables]
        /// <summary>
        /// The store this instance reads and writes, captured from Config.Instance in the
        /// constructor. RegisterConfigValues calls Config.Instance directly instead. Registration
        /// and the property accessors therefore reach the same store only while Config.Instance
        /// keeps returning the object captured here.
        /// </summary>
        private IConfig config;
        /// <summary>
        /// Set once in the constructor and never changed. When true, every property accessor goes
        /// to the store. When false, accessors touch only the fields, and the store is used only by
        /// the constructor's LoadFromConfig and by explicit SaveToConfig calls.
        /// </summary>
        private bool onlineMode;

        /// <summary>
        /// The value_ fields are this instance's cache. In offline mode they hold the constructor's
        /// snapshot plus any later sets. In online mode each field holds whatever its property last
        /// read or wrote, and until then it keeps its type default: null for strings, 0 for ints,
        /// false for bools.
        /// </summary>
        private string value_Language; // owner: CommonConfig
        private string value_AnonymousLoginUsername; // owner: CommonConfig
        private string value_LoginUsername; // owner: CommonConfig
        private string value_LastLoginUsername; // owner: CommonConfig
        private string value_CurrentSkinName; // owner: CommonConfig
        /// <summary>
        /// Bool fields such as this one are read with config.Is, int fields with config.GetInt and
        /// string fields with config.GetString. The field type must match the accessor used in both
        /// the property getter and LoadFromConfig.
        /// </summary>
        private bool value_StartTormeraNotifierWithWindows; // owner: CommonConfig
        private string value_EtailEmail; // owner: CommonConfig
        private string value_EtailName; // owner: CommonConfig
        private bool value_ShowCoverPicture; // owner: CommonConfig
        private bool value_IsRestartInProgress; // owner: CommonConfig
        /// <summary>
        /// An int setting. Its default (-1 here) comes from the Register call and the
        /// ResetToDefaults assignment, not from this field, which starts at 0 until a load or set
        /// fills it.
        /// </summary>
        private int value_AppGuiTabView; // owner: CommonConfig
        private bool value_AppFullScreen; // owner: CommonConfig
        private int value_AppWidth; // owner: CommonConfig
        private int value_AppHeight; // owner: CommonConfig
        private int value_AppPositionX; // owner: CommonConfig
        private int value_AppPositionY; // owner: CommonConfig
        private int value_AppGuiState; // owner: CommonConfig
        private bool value_AppGuiLeftButtonsVisible; // owner: CommonConfig
        private bool value_MinimizeToTray; // owner: CommonConfig
        private int value_HeightOfTabItemDisplay; // owner: CommonConfig
        private int value_HeightOfMPItemDisplay; // owner: CommonConfig
        private int value_MiniplayerWidth; // owner: CommonConfig
        private int value_ItemDisplayOnlyRectLeft; // owner: CommonConfig
        private int value_ItemDisplayOnlyRectTop; // owner: CommonConfig
        private int value_ItemDisplayOnlyRectWidth; // owner: CommonConfig
        private int value_ItemDisplayOnlyRectHeight; // owner: CommonConfig
        private bool value_MarketingTormeraNotifier; // owner: CommonConfig
        private bool value_MarketingTormeraStartEnd; // owner: CommonConfig
        private bool value_MarketingTormeraFooter; // owner: CommonConfig
        private int value_ZoomFactor; // owner: CommonConfig
        private string value_MessagingTestTool_Server; // owner: CommonConfig
        private string value_MessagingTestTool_UserName; // owner: CommonConfig
        /// <summary>
        /// Stored and returned as an ordinary string, the same way as every other string setting in
        /// this class.
        /// </summary>
        private string value_MessagingTestTool_Password; // owner: CommonConfig
        private string value_MessagingTestTool_AppVersion; // owner: CommonConfig
        private string value_MessagingTestTool_LicenseKey; // owner: CommonConfig
        private int value_MessagingTestTool_TormeraView; // owner: CommonConfig
        private int value_MessagingTestTool_ProductId; // owner: CommonConfig
        private int value_MessagingTestTool_RegistrationType; // owner: CommonConfig
        private bool value_MessagingTestTool_PollNotifierFlag; // owner: CommonConfig
        private int value_BroadcastViewsCurrentTilesMode; // owner: CommonConfig
        private string value_LastUsedArtists; // owner: CommonConfig
        private int value_TormeraConcept_Type; // owner: CommonConfig
        private string value_TormeraConcept_Value; // owner: CommonConfig
        private int value_LastUsedExportItem; // owner: CommonConfig
        /// <summary>
        /// Like every string field, this one is null on an online instance until its property is
        /// first read or written. On an offline instance it holds whatever GetString returned in
        /// the constructor.
        /// </summary>
        private string value_ViewServerInsteadOfDiscovery; // owner: CommonConfig
        private string value_MessagingServerInsteadOfBuiltIn; // owner: CommonConfig
        private int value_TormeraView; // owner: CommonConfig
        private string value_ProductExpiredTime; // owner: CommonConfig
        private bool value_ShowLoginDialogOnAppStart; // owner: CommonConfig
        private bool value_IsInMessagingTestToolMode; // owner: CommonConfig
        private string value_TormeraNotifierBackupValue; // owner: CommonConfig
        private string value_TormeraEventsNetworkHost; // owner: CommonConfig
        private bool value_XmppEncriptionEnabled; // owner: CommonConfig
        private bool value_DebugSkipCountryUpdateFromServer; // owner: CommonConfig
        private string value_CountryCodeFromServer; // owner: CommonConfig
        private string value_CountryNameFromServer; // owner: CommonConfig
        private string value_LatitudeFromServer; // owner: CommonConfig
        private string value_LongitudeFromServer; // owner: CommonConfig
        private string value_TormeraDiscoveryServers; // owner: CommonConfig
        private bool value_TormeraServerEnableEncryption; // owner: CommonConfig
        /// <summary>
        /// The last of the 61 fields. The count and order of the fields match the key constants,
        /// the Register calls, LoadFromConfig, SaveToConfig and ResetToDefaults.
        /// </summary>
        private bool value_ShowDebugInformationMenuItems; // owner: CommonConfig
        #endregion [Variables]

        #region [Constructor]
        /// <summary>
        /// onlineMode defaults to false, so new CommonConfig() gives an offline snapshot while the
        /// shared Instance uses true. Example: an offline instance created while the store holds
        /// Language "de" keeps returning "de" after another writer stores "fr". LoadFromConfig is
        /// private and runs only here, so the only way to see the new value is to create a new
        /// instance.
        /// </summary>
        public CommonConfig(bool onlineMode = false)
        {
            // The store is captured before the mode check because LoadFromConfig reads through
            // this field. Swapping the two steps would make LoadFromConfig read through an unset
            // field.
            config = Config.Instance;
            this.onlineMode = onlineMode;

            // Only offline instances load eagerly. An online instance refreshes each field on its
            // next get, so a snapshot taken here would be overwritten before it was ever returned.
            if (!onlineMode)
            {
                // An exception from any read in LoadFromConfig propagates out of the constructor,
                // so the caller receives no partly loaded instance.
                LoadFromConfig();
            }
        }

        /// <summary>
        /// Registers each key with its default in Config.Instance and records the key's scope
        /// through AddMyKey. The constructor does not call this method, so the owner of an instance
        /// must. ResetToDefaults repeats the same defaults as literals, and the two lists have to
        /// stay equal. A second call repeats every Register call, with whatever effect Register has
        /// on a key that already exists. mySections does not change on the repeat, because a
        /// HashSet ignores duplicates.
        /// </summary>
        public void RegisterConfigValues()
        {
            // Each Register call is followed by AddMyKey for the same key. Registration fills the
            // store default, and AddMyKey is what lets IsKeyMine recognise the key's scope.
            // Language is one of only two string settings with a non-empty default.
            Config.Instance.Register(key_Language, "en");
            AddMyKey(key_Language);
            Config.Instance.Register(key_AnonymousLoginUsername, "");
            AddMyKey(key_AnonymousLoginUsername);
            Config.Instance.Register(key_LoginUsername, "");
            AddMyKey(key_LoginUsername);
            Config.Instance.Register(key_LastLoginUsername, "");
            AddMyKey(key_LastLoginUsername);
            Config.Instance.Register(key_CurrentSkinName, "");
            AddMyKey(key_CurrentSkinName);
            // Each default's C# type follows the property type: bool literals for the flags, int
            // literals for the -1, 0, 1 and 100 entries, and string literals for the text
            // settings.
            Config.Instance.Register(key_StartTormeraNotifierWithWindows, true);
            AddMyKey(key_StartTormeraNotifierWithWindows);
            Config.Instance.Register(key_EtailEmail, "");
            AddMyKey(key_EtailEmail);
            Config.Instance.Register(key_EtailName, "");
            AddMyKey(key_EtailName);
            // ShowCoverPicture, AppGuiLeftButtonsVisible, the three marketing flags,
            // XmppEncriptionEnabled, TormeraServerEnableEncryption and
            // StartTormeraNotifierWithWindows are the eight bools registered as true. Every other
            // bool starts at false.
            Config.Instance.Register(key_ShowCoverPicture, true);
            AddMyKey(key_ShowCoverPicture);
            Config.Instance.Register(key_IsRestartInProgress, false);
            AddMyKey(key_IsRestartInProgress);
            // -1 is the default for eight int settings: AppGuiTabView, the four window size and
            // position values, TormeraConcept_Type, LastUsedExportItem and TormeraView.
            // ResetToDefaults assigns -1 to the same eight.
            Config.Instance.Register(key_AppGuiTabView, -1);
            AddMyKey(key_AppGuiTabView);
            Config.Instance.Register(key_AppFullScreen, false);
            AddMyKey(key_AppFullScreen);
            Config.Instance.Register(key_AppWidth, -1);
            AddMyKey(key_AppWidth);
            Config.Instance.Register(key_AppHeight, -1);
            AddMyKey(key_AppHeight);
            Config.Instance.Register(key_AppPositionX, -1);
            AddMyKey(key_AppPositionX);
            Config.Instance.Register(key_AppPositionY, -1);
            AddMyKey(key_AppPositionY);
            // AppGuiState starts at 0, unlike AppGuiTabView just above, which starts at -1.
            Config.Instance.Register(key_AppGuiState, 0);
            AddMyKey(key_AppGuiState);
            Config.Instance.Register(key_AppGuiLeftButtonsVisible, true);
            AddMyKey(key_AppGuiLeftButtonsVisible);
            Config.Instance.Register(key_MinimizeToTray, false);
            AddMyKey(key_MinimizeToTray);
            // Both item-display heights, the miniplayer width and the four rectangle values are
            // registered as 0, while the main window size and position are registered as -1.
            Config.Instance.Register(key_HeightOfTabItemDisplay, 0);
            AddMyKey(key_HeightOfTabItemDisplay);
            Config.Instance.Register(key_HeightOfMPItemDisplay, 0);
            AddMyKey(key_HeightOfMPItemDisplay);
            Config.Instance.Register(key_MiniplayerWidth, 0);
            AddMyKey(key_MiniplayerWidth);
            Config.Instance.Register(key_ItemDisplayOnlyRectLeft, 0);
            AddMyKey(key_ItemDisplayOnlyRectLeft);
            Config.Instance.Register(key_ItemDisplayOnlyRectTop, 0);
            AddMyKey(key_ItemDisplayOnlyRectTop);
            Config.Instance.Register(key_ItemDisplayOnlyRectWidth, 0);
            AddMyKey(key_ItemDisplayOnlyRectWidth);
            Config.Instance.Register(key_ItemDisplayOnlyRectHeight, 0);
            AddMyKey(key_ItemDisplayOnlyRectHeight);
            // The three marketing flags are separate keys, all registered and reset to true.
            Config.Instance.Register(key_MarketingTormeraNotifier, true);
            AddMyKey(key_MarketingTormeraNotifier);
            Config.Instance.Register(key_MarketingTormeraStartEnd, true);
            AddMyKey(key_MarketingTormeraStartEnd);
            Config.Instance.Register(key_MarketingTormeraFooter, true);
            AddMyKey(key_MarketingTormeraFooter);
            // ZoomFactor is the only setting registered with 100, and ResetToDefaults restores 100
            // as well.
            Config.Instance.Register(key_ZoomFactor, 100);
            AddMyKey(key_ZoomFactor);
            Config.Instance.Register(key_MessagingTestTool_Server, "");
            AddMyKey(key_MessagingTestTool_Server);
            Config.Instance.Register(key_MessagingTestTool_UserName, "");
            AddMyKey(key_MessagingTestTool_UserName);
            Config.Instance.Register(key_MessagingTestTool_Password, "");
            AddMyKey(key_MessagingTestTool_Password);
            Config.Instance.Register(key_MessagingTestTool_AppVersion, "");
            AddMyKey(key_MessagingTestTool_AppVersion);
            Config.Instance.Register(key_MessagingTestTool_LicenseKey, "");
            AddMyKey(key_MessagingTestTool_LicenseKey);
            // MessagingTestTool_TormeraView is registered as 0, unlike the MACHINE-scope
            // TormeraView further down, which is registered as -1.
            Config.Instance.Register(key_MessagingTestTool_TormeraView, 0);
            AddMyKey(key_MessagingTestTool_TormeraView);
            Config.Instance.Register(key_MessagingTestTool_ProductId, 0);
            AddMyKey(key_MessagingTestTool_ProductId);
            Config.Instance.Register(key_MessagingTestTool_RegistrationType, 0);
            AddMyKey(key_MessagingTestTool_RegistrationType);
            Config.Instance.Register(key_MessagingTestTool_PollNotifierFlag, false);
            AddMyKey(key_MessagingTestTool_PollNotifierFlag);
            // BroadcastViewsCurrentTilesMode is the only setting registered with 1.
            Config.Instance.Register(key_BroadcastViewsCurrentTilesMode, 1);
            AddMyKey(key_BroadcastViewsCurrentTilesMode);
            Config.Instance.Register(key_LastUsedArtists, "");
            AddMyKey(key_LastUsedArtists);
            Config.Instance.Register(key_TormeraConcept_Type, -1);
            AddMyKey(key_TormeraConcept_Type);
            Config.Instance.Register(key_TormeraConcept_Value, "");
            AddMyKey(key_TormeraConcept_Value);
            // Defaults to -1, like TormeraView below.
            Config.Instance.Register(key_LastUsedExportItem, -1);
            AddMyKey(key_LastUsedExportItem);
            // Registration follows the order of the key constants, so from here the keys are the
            // MACHINE-scope ones.
            Config.Instance.Register(key_ViewServerInsteadOfDiscovery, "");
            AddMyKey(key_ViewServerInsteadOfDiscovery);
            Config.Instance.Register(key_MessagingServerInsteadOfBuiltIn, "");
            AddMyKey(key_MessagingServerInsteadOfBuiltIn);
            Config.Instance.Register(key_TormeraView, -1);
            AddMyKey(key_TormeraView);
            Config.Instance.Register(key_ProductExpiredTime, "");
            AddMyKey(key_ProductExpiredTime);
            Config.Instance.Register(key_ShowLoginDialogOnAppStart, false);
            AddMyKey(key_ShowLoginDialogOnAppStart);
            Config.Instance.Register(key_IsInMessagingTestToolMode, false);
            AddMyKey(key_IsInMessagingTestToolMode);
            Config.Instance.Register(key_TormeraNotifierBackupValue, "");
            AddMyKey(key_TormeraNotifierBackupValue);
            Config.Instance.Register(key_TormeraEventsNetworkHost, "");
            AddMyKey(key_TormeraEventsNetworkHost);
            // XmppEncriptionEnabled is registered as true, as is TormeraServerEnableEncryption
            // below. ResetToDefaults sets both back to true.
            Config.Instance.Register(key_XmppEncriptionEnabled, true);
            AddMyKey(key_XmppEncriptionEnabled);
            Config.Instance.Register(key_DebugSkipCountryUpdateFromServer, false);
            AddMyKey(key_DebugSkipCountryUpdateFromServer);
            Config.Instance.Register(key_CountryCodeFromServer, "");
            AddMyKey(key_CountryCodeFromServer);
            Config.Instance.Register(key_CountryNameFromServer, "");
            AddMyKey(key_CountryNameFromServer);
            Config.Instance.Register(key_LatitudeFromServer, "");
            AddMyKey(key_LatitudeFromServer);
            Config.Instance.Register(key_LongitudeFromServer, "");
            AddMyKey(key_LongitudeFromServer);
            // Apart from Language, TormeraDiscoveryServers is the only string setting with a
            // non-empty default. ResetToDefaults repeats the same literal.
            Config.Instance.Register(key_TormeraDiscoveryServers, "discovery.musicservice.example");
            AddMyKey(key_TormeraDiscoveryServers);
            Config.Instance.Register(key_TormeraServerEnableEncryption, true);
            AddMyKey(key_TormeraServerEnableEncryption);
            Config.Instance.Register(key_ShowDebugInformationMenuItems, false);
            // The last registration. A key added later must get its own Register and AddMyKey pair
            // here, or it will have no registered default and IsKeyMine may not recognise its
            // scope.
            AddMyKey(key_ShowDebugInformationMenuItems);

        }

        #endregion [Constructor]

        #region Properties
        /// <summary>
        /// Every property below follows this pattern. Online: get calls config.GetString, stores
        /// the result in value_Language and returns it; set updates the field, then calls
        /// config.Set. Offline: get returns the field loaded in the constructor, and set changes
        /// only the field. Example: on Instance, Language = "de" writes "de" to the store, and the
        /// next get returns whatever the store holds at that moment.
        /// </summary>
        public string Language
        {
            // An online read has a side effect: it overwrites the cached field, which SaveToConfig
            // would later write back.
            get {
                if ( onlineMode )
                {
                    value_Language = config.GetString(key_Language);
                }
                return value_Language;
            }
            // The field is assigned before the store write, so if config.Set throws, the field
            // already holds the new value while the store may not.
            set 
            {
                value_Language = value;
                if ( onlineMode )
                {
                    config.Set(key_Language, value_Language);
                }
            }
        }

        /// <summary>
        /// A string setting read with GetString, default empty. It is a separate key from
        /// LoginUsername and LastLoginUsername, so setting one never changes the others.
        /// </summary>
        public string AnonymousLoginUsername
        {
            get {
                if ( onlineMode )
                {
                    value_AnonymousLoginUsername = config.GetString(key_AnonymousLoginUsername);
                }
                return value_AnonymousLoginUsername;
            }
            set 
            {
                value_AnonymousLoginUsername = value;
                if ( onlineMode )
                {
                    config.Set(key_AnonymousLoginUsername, value_AnonymousLoginUsername);
                }
            }
        }

        /// <summary>
        /// Default empty. ResetToDefaults clears it along with AnonymousLoginUsername and
        /// LastLoginUsername.
        /// </summary>
        public string LoginUsername
        {
            get {
                if ( onlineMode )
                {
                    value_LoginUsername = config.GetString(key_LoginUsername);
                }
                return value_LoginUsername;
            }
            set 
            {
                value_LoginUsername = value;
                if ( onlineMode )
                {
                    config.Set(key_LoginUsername, value_LoginUsername);
                }
            }
        }

        /// <summary>
        /// Independent of LoginUsername. Nothing here copies one into the other, so keeping the two
        /// in step is up to callers.
        /// </summary>
        public string LastLoginUsername
        {
            get {
                if ( onlineMode )
                {
                    value_LastLoginUsername = config.GetString(key_LastLoginUsername);
                }
                return value_LastLoginUsername;
            }
            set 
            {
                value_LastLoginUsername = value;
                if ( onlineMode )
                {
                    config.Set(key_LastLoginUsername, value_LastLoginUsername);
                }
            }
        }

        /// <summary>
        /// Default empty. The getter returns the stored text unchanged, including the empty string,
        /// and substitutes no fallback name.
        /// </summary>
        public string CurrentSkinName
        {
            get {
                if ( onlineMode )
                {
                    value_CurrentSkinName = config.GetString(key_CurrentSkinName);
                }
                return value_CurrentSkinName;
            }
            set 
            {
                value_CurrentSkinName = value;
                if ( onlineMode )
                {
                    config.Set(key_CurrentSkinName, value_CurrentSkinName);
                }
            }
        }

        /// <summary>
        /// A bool read with config.Is, registered and reset to true. An online set writes the new
        /// value at once, while an offline set waits for SaveToConfig.
        /// </summary>
        public bool StartTormeraNotifierWithWindows
        {
            get {
                if ( onlineMode )
                {
                    value_StartTormeraNotifierWithWindows = config.Is(key_StartTormeraNotifierWithWindows);
                }
                return value_StartTormeraNotifierWithWindows;
            }
            set 
            {
                value_StartTormeraNotifierWithWindows = value;
                if ( onlineMode )
                {
                    config.Set(key_StartTormeraNotifierWithWindows, value_StartTormeraNotifierWithWindows);
                }
            }
        }

        /// <summary>
        /// A plain string with default empty. The setter does no format check and passes any
        /// string, including null, to config.Set in online mode.
        /// </summary>
        public string EtailEmail
        {
            get {
                if ( onlineMode )
                {
                    value_EtailEmail = config.GetString(key_EtailEmail);
                }
                return value_EtailEmail;
            }
            set 
            {
                value_EtailEmail = value;
                if ( onlineMode )
                {
                    config.Set(key_EtailEmail, value_EtailEmail);
                }
            }
        }

        /// <summary>
        /// Default empty. It is stored separately from EtailEmail, so the two can be set to
        /// unrelated values.
        /// </summary>
        public string EtailName
        {
            get {
                if ( onlineMode )
                {
                    value_EtailName = config.GetString(key_EtailName);
                }
                return value_EtailName;
            }
            set 
            {
                value_EtailName = value;
                if ( onlineMode )
                {
                    config.Set(key_EtailName, value_EtailName);
                }
            }
        }

        /// <summary>
        /// A bool registered and reset to true, like the other display flags in the true group.
        /// </summary>
        public bool ShowCoverPicture
        {
            get {
                if ( onlineMode )
                {
                    value_ShowCoverPicture = config.Is(key_ShowCoverPicture);
                }
                return value_ShowCoverPicture;
            }
            set
            {
                value_ShowCoverPicture = value;
                if ( onlineMode )
                {
                    config.Set(key_ShowCoverPicture, value_ShowCoverPicture);
                }
            }
        }

        /// <summary>
        /// Default false. An online set reaches the store at once, so any other online instance
        /// sees it on its next get. An offline instance created earlier keeps its snapshot value
        /// until it is recreated.
        /// </summary>
        public bool IsRestartInProgress
        {
            get {
                if ( onlineMode )
                {
                    value_IsRestartInProgress = config.Is(key_IsRestartInProgress);
                }
                return value_IsRestartInProgress;
            }
            set 
            {
                value_IsRestartInProgress = value;
                if ( onlineMode )
                {
                    config.Set(key_IsRestartInProgress, value_IsRestartInProgress);
                }
            }
        }

        /// <summary>
        /// An int read with GetInt, registered and reset to -1, unlike AppGuiState, which uses 0.
        /// </summary>
        public int AppGuiTabView
        {
            get {
                if ( onlineMode )
                {
                    value_AppGuiTabView = config.GetInt(key_AppGuiTabView);
                }
                return value_AppGuiTabView;
            }
            set 
            {
                value_AppGuiTabView = value;
                if ( onlineMode )
                {
                    config.Set(key_AppGuiTabView, value_AppGuiTabView);
                }
            }
        }

        /// <summary>
        /// A bool with default false. It is a separate key from AppGuiState and the size and
        /// position settings, so nothing here keeps it consistent with them.
        /// </summary>
        public bool AppFullScreen
        {
            get {
                if ( onlineMode )
                {
                    value_AppFullScreen = config.Is(key_AppFullScreen);
                }
                return value_AppFullScreen;
            }
            set 
            {
                value_AppFullScreen = value;
                if ( onlineMode )
                {
                    config.Set(key_AppFullScreen, value_AppFullScreen);
                }
            }
        }

        /// <summary>
        /// Window width, height and position are four independent int keys, each registered and
        /// reset to -1. Saving new window bounds in online mode takes four separate store writes,
        /// one per property set.
        /// </summary>
        public int AppWidth
        {
            get {
                if ( onlineMode )
                {
                    value_AppWidth = config.GetInt(key_AppWidth);
                }
                return value_AppWidth;
            }
            set 
            {
                value_AppWidth = value;
                if ( onlineMode )
                {
                    config.Set(key_AppWidth, value_AppWidth);
                }
            }
        }

        /// <summary>
        /// Default -1, paired with AppWidth. The two are read and written independently.
        /// </summary>
        public int AppHeight
        {
            get {
                if ( onlineMode )
                {
                    value_AppHeight = config.GetInt(key_AppHeight);
                }
                return value_AppHeight;
            }
            set 
            {
                value_AppHeight = value;
                if ( onlineMode )
                {
                    config.Set(key_AppHeight, value_AppHeight);
                }
            }
        }

        /// <summary>
        /// Default -1. Each coordinate has its own key, so X and Y can be read or written one
        /// without the other.
        /// </summary>
        public int AppPositionX
        {
            get {
                if ( onlineMode )
                {
                    value_AppPositionX = config.GetInt(key_AppPositionX);
                }
                return value_AppPositionX;
            }
            set 
            {
                value_AppPositionX = value;
                if ( onlineMode )
                {
                    config.Set(key_AppPositionX, value_AppPositionX);
                }
            }
        }

        /// <summary>
        /// Default -1, the partner of AppPositionX. ResetToDefaults resets both.
        /// </summary>
        public int AppPositionY
        {
            get {
                if ( onlineMode )
                {
                    value_AppPositionY = config.GetInt(key_AppPositionY);
                }
                return value_AppPositionY;
            }
            set 
            {
                value_AppPositionY = value;
                if ( onlineMode )
                {
                    config.Set(key_AppPositionY, value_AppPositionY);
                }
            }
        }

        /// <summary>
        /// An int with default 0, read with GetInt. This class applies no range check, so any int
        /// the caller sets is stored.
        /// </summary>
        public int AppGuiState
        {
            get {
                if ( onlineMode )
                {
                    value_AppGuiState = config.GetInt(key_AppGuiState);
                }
                return value_AppGuiState;
            }
            set 
            {
                value_AppGuiState = value;
                if ( onlineMode )
                {
                    config.Set(key_AppGuiState, value_AppGuiState);
                }
            }
        }

        /// <summary>
        /// A bool registered and reset to true. In offline mode a set here is lost unless
        /// SaveToConfig follows.
        /// </summary>
        public bool AppGuiLeftButtonsVisible
        {
            get {
                if ( onlineMode )
                {
                    value_AppGuiLeftButtonsVisible = config.Is(key_AppGuiLeftButtonsVisible);
                }
                return value_AppGuiLeftButtonsVisible;
            }
            set 
            {
                value_AppGuiLeftButtonsVisible = value;
                if ( onlineMode )
                {
                    config.Set(key_AppGuiLeftButtonsVisible, value_AppGuiLeftButtonsVisible);
                }
            }
        }

        /// <summary>
        /// A bool with default false. Its value is stored and returned without interpretation.
        /// </summary>
        public bool MinimizeToTray
        {
            get {
                if ( onlineMode )
                {
                    value_MinimizeToTray = config.Is(key_MinimizeToTray);
                }
                return value_MinimizeToTray;
            }
            set 
            {
                value_MinimizeToTray = value;
                if ( onlineMode )
                {
                    config.Set(key_MinimizeToTray, value_MinimizeToTray);
                }
            }
        }

        /// <summary>
        /// An int with default 0. Like the other display heights, it is stored as given, with no
        /// lower bound applied here.
        /// </summary>
        public int HeightOfTabItemDisplay
        {
            get {
                if ( onlineMode )
                {
                    value_HeightOfTabItemDisplay = config.GetInt(key_HeightOfTabItemDisplay);
                }
                return value_HeightOfTabItemDisplay;
            }
            set 
            {
                value_HeightOfTabItemDisplay = value;
                if ( onlineMode )
                {
                    config.Set(key_HeightOfTabItemDisplay, value_HeightOfTabItemDisplay);
                }
            }
        }

        /// <summary>
        /// An int with default 0, a separate key from HeightOfTabItemDisplay. The two are reset
        /// together in ResetToDefaults.
        /// </summary>
        public int HeightOfMPItemDisplay
        {
            get {
                if ( onlineMode )
                {
                    value_HeightOfMPItemDisplay = config.GetInt(key_HeightOfMPItemDisplay);
                }
                return value_HeightOfMPItemDisplay;
            }
            set 
            {
                value_HeightOfMPItemDisplay = value;
                if ( onlineMode )
                {
                    config.Set(key_HeightOfMPItemDisplay, value_HeightOfMPItemDisplay);
                }
            }
        }

        /// <summary>
        /// An int with default 0, read with GetInt, and the only width setting here besides
        /// AppWidth, which starts at -1 instead.
        /// </summary>
        public int MiniplayerWidth
        {
            get {
                if ( onlineMode )
                {
                    value_MiniplayerWidth = config.GetInt(key_MiniplayerWidth);
                }
                return value_MiniplayerWidth;
            }
            set 
            {
                value_MiniplayerWidth = value;
                if ( onlineMode )
                {
                    config.Set(key_MiniplayerWidth, value_MiniplayerWidth);
                }
            }
        }

        /// <summary>
        /// The first of the four rectangle ints, all defaulting to 0. A caller updating the
        /// rectangle sets each one separately, and in online mode each set is an individual store
        /// write.
        /// </summary>
        public int ItemDisplayOnlyRectLeft
        {
            get {
                if ( onlineMode )
                {
                    value_ItemDisplayOnlyRectLeft = config.GetInt(key_ItemDisplayOnlyRectLeft);
                }
                return value_ItemDisplayOnlyRectLeft;
            }
            set 
            {
                value_ItemDisplayOnlyRectLeft = value;
                if ( onlineMode )
                {
                    config.Set(key_ItemDisplayOnlyRectLeft, value_ItemDisplayOnlyRectLeft);
                }
            }
        }

        /// <summary>
        /// Default 0, the top coordinate of the four-part rectangle.
        /// </summary>
        public int ItemDisplayOnlyRectTop
        {
            get {
                if ( onlineMode )
                {
                    value_ItemDisplayOnlyRectTop = config.GetInt(key_ItemDisplayOnlyRectTop);
                }
                return value_ItemDisplayOnlyRectTop;
            }
            set 
            {
                value_ItemDisplayOnlyRectTop = value;
                if ( onlineMode )
                {
                    config.Set(key_ItemDisplayOnlyRectTop, value_ItemDisplayOnlyRectTop);
                }
            }
        }

        /// <summary>
        /// Default 0. This class imposes no relation between width and the other rectangle values.
        /// </summary>
        public int ItemDisplayOnlyRectWidth
        {
            get {
                if ( onlineMode )
                {
                    value_ItemDisplayOnlyRectWidth = config.GetInt(key_ItemDisplayOnlyRectWidth);
                }
                return value_ItemDisplayOnlyRectWidth;
            }
            set 
            {
                value_ItemDisplayOnlyRectWidth = value;
                if ( onlineMode )
                {
                    config.Set(key_ItemDisplayOnlyRectWidth, value_ItemDisplayOnlyRectWidth);
                }
            }
        }

        /// <summary>
        /// Default 0, the last of the four rectangle keys.
        /// </summary>
        public int ItemDisplayOnlyRectHeight
        {
            get {
                if ( onlineMode )
                {
                    value_ItemDisplayOnlyRectHeight = config.GetInt(key_ItemDisplayOnlyRectHeight);
                }
                return value_ItemDisplayOnlyRectHeight;
            }
            set 
            {
                value_ItemDisplayOnlyRectHeight = value;
                if ( onlineMode )
                {
                    config.Set(key_ItemDisplayOnlyRectHeight, value_ItemDisplayOnlyRectHeight);
                }
            }
        }

        /// <summary>
        /// One of three marketing flags, each its own bool key registered and reset to true.
        /// </summary>
        public bool MarketingTormeraNotifier
        {
            get {
                if ( onlineMode )
                {
                    value_MarketingTormeraNotifier = config.Is(key_MarketingTormeraNotifier);
                }
                return value_MarketingTormeraNotifier;
            }
            set 
            {
                value_MarketingTormeraNotifier = value;
                if ( onlineMode )
                {
                    config.Set(key_MarketingTormeraNotifier, value_MarketingTormeraNotifier);
                }
            }
        }

        /// <summary>
        /// Default true. It is independent of the other two marketing flags.
        /// </summary>
        public bool MarketingTormeraStartEnd
        {
            get {
                if ( onlineMode )
                {
                    value_MarketingTormeraStartEnd = config.Is(key_MarketingTormeraStartEnd);
                }
                return value_MarketingTormeraStartEnd;
            }
            set 
            {
                value_MarketingTormeraStartEnd = value;
                if ( onlineMode )
                {
                    config.Set(key_MarketingTormeraStartEnd, value_MarketingTormeraStartEnd);
                }
            }
        }

        /// <summary>
        /// Default true, the third marketing flag.
        /// </summary>
        public bool MarketingTormeraFooter
        {
            get {
                if ( onlineMode )
                {
                    value_MarketingTormeraFooter = config.Is(key_MarketingTormeraFooter);
                }
                return value_MarketingTormeraFooter;
            }
            set 
            {
                value_MarketingTormeraFooter = value;
                if ( onlineMode )
                {
                    config.Set(key_MarketingTormeraFooter, value_MarketingTormeraFooter);
                }
            }
        }

        /// <summary>
        /// An int read with GetInt, registered and reset to 100. No range check happens here, so 0
        /// or negative values pass through unchanged.
        /// </summary>
        public int ZoomFactor
        {
            get {
                if ( onlineMode )
                {
                    value_ZoomFactor = config.GetInt(key_ZoomFactor);
                }
                return value_ZoomFactor;
            }
            set 
            {
                value_ZoomFactor = value;
                if ( onlineMode )
                {
                    config.Set(key_ZoomFactor, value_ZoomFactor);
                }
            }
        }

        /// <summary>
        /// A string with default empty, the first of the five MessagingTestTool_ string settings.
        /// </summary>
        public string MessagingTestTool_Server
        {
            get {
                if ( onlineMode )
                {
                    value_MessagingTestTool_Server = config.GetString(key_MessagingTestTool_Server);
                }
                return value_MessagingTestTool_Server;
            }
            set 
            {
                value_MessagingTestTool_Server = value;
                if ( onlineMode )
                {
                    config.Set(key_MessagingTestTool_Server, value_MessagingTestTool_Server);
                }
            }
        }

        /// <summary>
        /// Default empty. It is stored independently of MessagingTestTool_Server.
        /// </summary>
        public string MessagingTestTool_UserName
        {
            get {
                if ( onlineMode )
                {
                    value_MessagingTestTool_UserName = config.GetString(key_MessagingTestTool_UserName);
                }
                return value_MessagingTestTool_UserName;
            }
            set 
            {
                value_MessagingTestTool_UserName = value;
                if ( onlineMode )
                {
                    config.Set(key_MessagingTestTool_UserName, value_MessagingTestTool_UserName);
                }
            }
        }

        /// <summary>
        /// Handled exactly like the other strings. The getter and setter move the text to and from
        /// the store through GetString and Set.
        /// </summary>
        public string MessagingTestTool_Password
        {
            get {
                if ( onlineMode )
                {
                    value_MessagingTestTool_Password = config.GetString(key_MessagingTestTool_Password);
                }
                return value_MessagingTestTool_Password;
            }
            set 
            {
                value_MessagingTestTool_Password = value;
                if ( onlineMode )
                {
                    config.Set(key_MessagingTestTool_Password, value_MessagingTestTool_Password);
                }
            }
        }

        /// <summary>
        /// Default empty. This class applies no version parsing; the text is stored and returned as
        /// is.
        /// </summary>
        public string MessagingTestTool_AppVersion
        {
            get {
                if ( onlineMode )
                {
                    value_MessagingTestTool_AppVersion = config.GetString(key_MessagingTestTool_AppVersion);
                }
                return value_MessagingTestTool_AppVersion;
            }
            set 
            {
                value_MessagingTestTool_AppVersion = value;
                if ( onlineMode )
                {
                    config.Set(key_MessagingTestTool_AppVersion, value_MessagingTestTool_AppVersion);
                }
            }
        }

        /// <summary>
        /// Default empty, a plain string setting.
        /// </summary>
        public string MessagingTestTool_LicenseKey
        {
            get {
                if ( onlineMode )
                {
                    value_MessagingTestTool_LicenseKey = config.GetString(key_MessagingTestTool_LicenseKey);
                }
                return value_MessagingTestTool_LicenseKey;
            }
            set 
            {
                value_MessagingTestTool_LicenseKey = value;
                if ( onlineMode )
                {
                    config.Set(key_MessagingTestTool_LicenseKey, value_MessagingTestTool_LicenseKey);
                }
            }
        }

        /// <summary>
        /// An int default 0. It is a USER-scope key distinct from the MACHINE-scope TormeraView,
        /// which defaults to -1.
        /// </summary>
        public int MessagingTestTool_TormeraView
        {
            get {
                if ( onlineMode )
                {
                    value_MessagingTestTool_TormeraView = config.GetInt(key_MessagingTestTool_TormeraView);
                }
                return value_MessagingTestTool_TormeraView;
            }
            set 
            {
                value_MessagingTestTool_TormeraView = value;
                if ( onlineMode )
                {
                    config.Set(key_MessagingTestTool_TormeraView, value_MessagingTestTool_TormeraView);
                }
            }
        }

        /// <summary>
        /// An int with default 0, read with GetInt.
        /// </summary>
        public int MessagingTestTool_ProductId
        {
            get {
                if ( onlineMode )
                {
                    value_MessagingTestTool_ProductId = config.GetInt(key_MessagingTestTool_ProductId);
                }
                return value_MessagingTestTool_ProductId;
            }
            set 
            {
                value_MessagingTestTool_ProductId = value;
                if ( onlineMode )
                {
                    config.Set(key_MessagingTestTool_ProductId, value_MessagingTestTool_ProductId);
                }
            }
        }

        /// <summary>
        /// An int with default 0. Values are stored without any check against a set of known
        /// values.
        /// </summary>
        public int MessagingTestTool_RegistrationType
        {
            get {
                if ( onlineMode )
                {
                    value_MessagingTestTool_RegistrationType = config.GetInt(key_MessagingTestTool_RegistrationType);
                }
                return value_MessagingTestTool_RegistrationType;
            }
            set 
            {
                value_MessagingTestTool_RegistrationType = value;
                if ( onlineMode )
                {
                    config.Set(key_MessagingTestTool_RegistrationType, value_MessagingTestTool_RegistrationType);
                }
            }
        }

        /// <summary>
        /// The only bool among the MessagingTestTool_ settings, registered and reset to false.
        /// </summary>
        public bool MessagingTestTool_PollNotifierFlag
        {
            get {
                if ( onlineMode )
                {
                    value_MessagingTestTool_PollNotifierFlag = config.Is(key_MessagingTestTool_PollNotifierFlag);
                }
                return value_MessagingTestTool_PollNotifierFlag;
            }
            set 
            {
                value_MessagingTestTool_PollNotifierFlag = value;
                if ( onlineMode )
                {
                    config.Set(key_MessagingTestTool_PollNotifierFlag, value_MessagingTestTool_PollNotifierFlag);
                }
            }
        }

        /// <summary>
        /// An int registered and reset to 1, the only setting with that default.
        /// </summary>
        public int BroadcastViewsCurrentTilesMode
        {
            get {
                if ( onlineMode )
                {
                    value_BroadcastViewsCurrentTilesMode = config.GetInt(key_BroadcastViewsCurrentTilesMode);
                }
                return value_BroadcastViewsCurrentTilesMode;
            }
            set 
            {
                value_BroadcastViewsCurrentTilesMode = value;
                if ( onlineMode )
                {
                    config.Set(key_BroadcastViewsCurrentTilesMode, value_BroadcastViewsCurrentTilesMode);
                }
            }
        }

        /// <summary>
        /// A single string with default empty. This class stores and returns the text unchanged and
        /// does not split it into entries.
        /// </summary>
        public string LastUsedArtists
        {
            get {
                if ( onlineMode )
                {
                    value_LastUsedArtists = config.GetString(key_LastUsedArtists);
                }
                return value_LastUsedArtists;
            }
            set 
            {
                value_LastUsedArtists = value;
                if ( onlineMode )
                {
                    config.Set(key_LastUsedArtists, value_LastUsedArtists);
                }
            }
        }

        /// <summary>
        /// An int registered and reset to -1. It is written separately from TormeraConcept_Value,
        /// so code that changes both must set both.
        /// </summary>
        public int TormeraConcept_Type
        {
            get {
                if ( onlineMode )
                {
                    value_TormeraConcept_Type = config.GetInt(key_TormeraConcept_Type);
                }
                return value_TormeraConcept_Type;
            }
            set 
            {
                value_TormeraConcept_Type = value;
                if ( onlineMode )
                {
                    config.Set(key_TormeraConcept_Type, value_TormeraConcept_Type);
                }
            }
        }

        /// <summary>
        /// A string with default empty, the partner of TormeraConcept_Type.
        /// </summary>
        public string TormeraConcept_Value
        {
            get {
                if ( onlineMode )
                {
                    value_TormeraConcept_Value = config.GetString(key_TormeraConcept_Value);
                }
                return value_TormeraConcept_Value;
            }
            set 
            {
                value_TormeraConcept_Value = value;
                if ( onlineMode )
                {
                    config.Set(key_TormeraConcept_Value, value_TormeraConcept_Value);
                }
            }
        }

        /// <summary>
        /// An int read with GetInt through the same read-through pattern as the other ints.
        /// </summary>
        public int LastUsedExportItem
        {
            get {
                if ( onlineMode )
                {
                    value_LastUsedExportItem = config.GetInt(key_LastUsedExportItem);
                }
                return value_LastUsedExportItem;
            }
            set 
            {
                value_LastUsedExportItem = value;
                if ( onlineMode )
                {
                    config.Set(key_LastUsedExportItem, value_LastUsedExportItem);
                }
            }
        }

        /// <summary>
        /// A MACHINE-scope string with default empty. This class does not interpret it and returns
        /// whatever text is stored.
        /// </summary>
        public string ViewServerInsteadOfDiscovery
        {
            get {
                if ( onlineMode )
                {
                    value_ViewServerInsteadOfDiscovery = config.GetString(key_ViewServerInsteadOfDiscovery);
                }
                return value_ViewServerInsteadOfDiscovery;
            }
            set 
            {
                value_ViewServerInsteadOfDiscovery = value;
                if ( onlineMode )
                {
                    config.Set(key_ViewServerInsteadOfDiscovery, value_ViewServerInsteadOfDiscovery);
                }
            }
        }

        /// <summary>
        /// A MACHINE-scope string that defaults to empty. When set, it replaces the built-in base
        /// address of the messaging (dialog API) server; the messaging test-tool mode still wins.
        /// </summary>
        public string MessagingServerInsteadOfBuiltIn
        {
            get {
                if ( onlineMode )
                {
                    value_MessagingServerInsteadOfBuiltIn = config.GetString(key_MessagingServerInsteadOfBuiltIn);
                }
                return value_MessagingServerInsteadOfBuiltIn;
            }
            set 
            {
                value_MessagingServerInsteadOfBuiltIn = value;
                if ( onlineMode )
                {
                    config.Set(key_MessagingServerInsteadOfBuiltIn, value_MessagingServerInsteadOfBuiltIn);
                }
            }
        }

        /// <summary>
        /// A MACHINE-scope int registered and reset to -1. It is separate from the USER-scope
        /// MessagingTestTool_TormeraView, which starts at 0.
        /// </summary>
        public int TormeraView
        {
            get {
                if ( onlineMode )
                {
                    value_TormeraView = config.GetInt(key_TormeraView);
                }
                return value_TormeraView;
            }
            set 
            {
                value_TormeraView = value;
                if ( onlineMode )
                {
                    config.Set(key_TormeraView, value_TormeraView);
                }
            }
        }

        /// <summary>
        /// Kept as a string with default empty. No date parsing happens here, so callers get back
        /// exactly the stored text.
        /// </summary>
        public string ProductExpiredTime
        {
            get {
                if ( onlineMode )
                {
                    value_ProductExpiredTime = config.GetString(key_ProductExpiredTime);
                }
                return value_ProductExpiredTime;
            }
            set 
            {
                value_ProductExpiredTime = value;
                if ( onlineMode )
                {
                    config.Set(key_ProductExpiredTime, value_ProductExpiredTime);
                }
            }
        }

        /// <summary>
        /// A MACHINE-scope bool with default false.
        /// </summary>
        public bool ShowLoginDialogOnAppStart
        {
            get {
                if ( onlineMode )
                {
                    value_ShowLoginDialogOnAppStart = config.Is(key_ShowLoginDialogOnAppStart);
                }
                return value_ShowLoginDialogOnAppStart;
            }
            set 
            {
                value_ShowLoginDialogOnAppStart = value;
                if ( onlineMode )
                {
                    config.Set(key_ShowLoginDialogOnAppStart, value_ShowLoginDialogOnAppStart);
                }
            }
        }

        /// <summary>
        /// A MACHINE-scope bool with default false, read with config.Is. An online set writes it
        /// immediately.
        /// </summary>
        public bool IsInMessagingTestToolMode
        {
            get {
                if ( onlineMode )
                {
                    value_IsInMessagingTestToolMode = config.Is(key_IsInMessagingTestToolMode);
                }
                return value_IsInMessagingTestToolMode;
            }
            set 
            {
                value_IsInMessagingTestToolMode = value;
                if ( onlineMode )
                {
                    config.Set(key_IsInMessagingTestToolMode, value_IsInMessagingTestToolMode);
                }
            }
        }

        /// <summary>
        /// A MACHINE-scope string with default empty. It is stored and returned without change.
        /// </summary>
        public string TormeraNotifierBackupValue
        {
            get {
                if ( onlineMode )
                {
                    value_TormeraNotifierBackupValue = config.GetString(key_TormeraNotifierBackupValue);
                }
                return value_TormeraNotifierBackupValue;
            }
            set 
            {
                value_TormeraNotifierBackupValue = value;
                if ( onlineMode )
                {
                    config.Set(key_TormeraNotifierBackupValue, value_TormeraNotifierBackupValue);
                }
            }
        }

        /// <summary>
        /// A string with default empty. The host text is not validated here.
        /// </summary>
        public string TormeraEventsNetworkHost
        {
            get {
                if ( onlineMode )
                {
                    value_TormeraEventsNetworkHost = config.GetString(key_TormeraEventsNetworkHost);
                }
                return value_TormeraEventsNetworkHost;
            }
            set 
            {
                value_TormeraEventsNetworkHost = value;
                if ( onlineMode )
                {
                    config.Set(key_TormeraEventsNetworkHost, value_TormeraEventsNetworkHost);
                }
            }
        }

        /// <summary>
        /// A bool registered and reset to true, like TormeraServerEnableEncryption. The two are
        /// separate keys and can differ.
        /// </summary>
        public bool XmppEncriptionEnabled
        {
            get {
                if ( onlineMode )
                {
                    value_XmppEncriptionEnabled = config.Is(key_XmppEncriptionEnabled);
                }
                return value_XmppEncriptionEnabled;
            }
            set 
            {
                value_XmppEncriptionEnabled = value;
                if ( onlineMode )
                {
                    config.Set(key_XmppEncriptionEnabled, value_XmppEncriptionEnabled);
                }
            }
        }

        /// <summary>
        /// A bool with default false. An online instance picks up a change to it on its next get.
        /// </summary>
        public bool DebugSkipCountryUpdateFromServer
        {
            get {
                if ( onlineMode )
                {
                    value_DebugSkipCountryUpdateFromServer = config.Is(key_DebugSkipCountryUpdateFromServer);
                }
                return value_DebugSkipCountryUpdateFromServer;
            }
            set 
            {
                value_DebugSkipCountryUpdateFromServer = value;
                if ( onlineMode )
                {
                    config.Set(key_DebugSkipCountryUpdateFromServer, value_DebugSkipCountryUpdateFromServer);
                }
            }
        }

        /// <summary>
        /// The four FromServer strings (country code, country name, latitude, longitude) are
        /// separate keys, each defaulting to empty. Latitude and longitude are kept as text rather
        /// than numbers, so no number parsing or formatting happens in this class.
        /// </summary>
        public string CountryCodeFromServer
        {
            get {
                if ( onlineMode )
                {
                    value_CountryCodeFromServer = config.GetString(key_CountryCodeFromServer);
                }
                return value_CountryCodeFromServer;
            }
            set 
            {
                value_CountryCodeFromServer = value;
                if ( onlineMode )
                {
                    config.Set(key_CountryCodeFromServer, value_CountryCodeFromServer);
                }
            }
        }

        /// <summary>
        /// Default empty. It is written independently of CountryCodeFromServer, so the two may
        /// disagree if only one is set.
        /// </summary>
        public string CountryNameFromServer
        {
            get {
                if ( onlineMode )
                {
                    value_CountryNameFromServer = config.GetString(key_CountryNameFromServer);
                }
                return value_CountryNameFromServer;
            }
            set 
            {
                value_CountryNameFromServer = value;
                if ( onlineMode )
                {
                    config.Set(key_CountryNameFromServer, value_CountryNameFromServer);
                }
            }
        }

        /// <summary>
        /// Default empty. Stored as text, so the number format is whatever the caller supplied.
        /// </summary>
        public string LatitudeFromServer
        {
            get {
                if ( onlineMode )
                {
                    value_LatitudeFromServer = config.GetString(key_LatitudeFromServer);
                }
                return value_LatitudeFromServer;
            }
            set 
            {
                value_LatitudeFromServer = value;
                if ( onlineMode )
                {
                    config.Set(key_LatitudeFromServer, value_LatitudeFromServer);
                }
            }
        }

        /// <summary>
        /// Default empty, the partner of LatitudeFromServer.
        /// </summary>
        public string LongitudeFromServer
        {
            get {
                if ( onlineMode )
                {
                    value_LongitudeFromServer = config.GetString(key_LongitudeFromServer);
                }
                return value_LongitudeFromServer;
            }
            set 
            {
                value_LongitudeFromServer = value;
                if ( onlineMode )
                {
                    config.Set(key_LongitudeFromServer, value_LongitudeFromServer);
                }
            }
        }

        /// <summary>
        /// One string, registered and reset to a non-empty default. This class keeps it as a single
        /// string and does not split it into parts.
        /// </summary>
        public string TormeraDiscoveryServers
        {
            get {
                if ( onlineMode )
                {
                    value_TormeraDiscoveryServers = config.GetString(key_TormeraDiscoveryServers);
                }
                return value_TormeraDiscoveryServers;
            }
            set 
            {
                value_TormeraDiscoveryServers = value;
                if ( onlineMode )
                {
                    config.Set(key_TormeraDiscoveryServers, value_TormeraDiscoveryServers);
                }
            }
        }

        /// <summary>
        /// A bool registered and reset to true.
        /// </summary>
        public bool TormeraServerEnableEncryption
        {
            get {
                if ( onlineMode )
                {
                    value_TormeraServerEnableEncryption = config.Is(key_TormeraServerEnableEncryption);
                }
                return value_TormeraServerEnableEncryption;
            }
            set 
            {
                value_TormeraServerEnableEncryption = value;
                if ( onlineMode )
                {
                    config.Set(key_TormeraServerEnableEncryption, value_TormeraServerEnableEncryption);
                }
            }
        }

        /// <summary>
        /// A bool with default false, the last of the 61 properties.
        /// </summary>
        public bool ShowDebugInformationMenuItems
        {
            get {
                if ( onlineMode )
                {
                    value_ShowDebugInformationMenuItems = config.Is(key_ShowDebugInformationMenuItems);
                }
                return value_ShowDebugInformationMenuItems;
            }
            set 
            {
                value_ShowDebugInformationMenuItems = value;
                if ( onlineMode )
                {
                    config.Set(key_ShowDebugInformationMenuItems, value_ShowDebugInformationMenuItems);
                }
            }
        }
        #endregion Properties
        
        #region Helpers

        /// <summary>
        /// Fills all 61 fields from the store in key-constant order, using GetString, Is or GetInt
        /// to match each field's type. It is private, the constructor is its only caller, and only
        /// offline instances reach it. An offline instance therefore never re-reads the store;
        /// creating a new instance is the way to pick up changes.
        /// </summary>
        private void LoadFromConfig()
        {
            // The reads happen one after another with no locking here, so if the store changes
            // during construction, the snapshot can mix values from before and after the change.
            value_Language = config.GetString(key_Language);
            value_AnonymousLoginUsername = config.GetString(key_AnonymousLoginUsername);
            value_LoginUsername = config.GetString(key_LoginUsername);
            value_LastLoginUsername = config.GetString(key_LastLoginUsername);
            value_CurrentSkinName = config.GetString(key_CurrentSkinName);
            value_StartTormeraNotifierWithWindows = config.Is(key_StartTormeraNotifierWithWindows);
            value_EtailEmail = config.GetString(key_EtailEmail);
            value_EtailName = config.GetString(key_EtailName);
            value_ShowCoverPicture = config.Is(key_ShowCoverPicture);
            value_IsRestartInProgress = config.Is(key_IsRestartInProgress);
            value_AppGuiTabView = config.GetInt(key_AppGuiTabView);
            value_AppFullScreen = config.Is(key_AppFullScreen);
            value_AppWidth = config.GetInt(key_AppWidth);
            value_AppHeight = config.GetInt(key_AppHeight);
            value_AppPositionX = config.GetInt(key_AppPositionX);
            value_AppPositionY = config.GetInt(key_AppPositionY);
            value_AppGuiState = config.GetInt(key_AppGuiState);
            value_AppGuiLeftButtonsVisible = config.Is(key_AppGuiLeftButtonsVisible);
            value_MinimizeToTray = config.Is(key_MinimizeToTray);
            value_HeightOfTabItemDisplay = config.GetInt(key_HeightOfTabItemDisplay);
            value_HeightOfMPItemDisplay = config.GetInt(key_HeightOfMPItemDisplay);
            value_MiniplayerWidth = config.GetInt(key_MiniplayerWidth);
            value_ItemDisplayOnlyRectLeft = config.GetInt(key_ItemDisplayOnlyRectLeft);
            value_ItemDisplayOnlyRectTop = config.GetInt(key_ItemDisplayOnlyRectTop);
            value_ItemDisplayOnlyRectWidth = config.GetInt(key_ItemDisplayOnlyRectWidth);
            value_ItemDisplayOnlyRectHeight = config.GetInt(key_ItemDisplayOnlyRectHeight);
            value_MarketingTormeraNotifier = config.Is(key_MarketingTormeraNotifier);
            value_MarketingTormeraStartEnd = config.Is(key_MarketingTormeraStartEnd);
            value_MarketingTormeraFooter = config.Is(key_MarketingTormeraFooter);
            value_ZoomFactor = config.GetInt(key_ZoomFactor);
            value_MessagingTestTool_Server = config.GetString(key_MessagingTestTool_Server);
            value_MessagingTestTool_UserName = config.GetString(key_MessagingTestTool_UserName);
            value_MessagingTestTool_Password = config.GetString(key_MessagingTestTool_Password);
            value_MessagingTestTool_AppVersion = config.GetString(key_MessagingTestTool_AppVersion);
            value_MessagingTestTool_LicenseKey = config.GetString(key_MessagingTestTool_LicenseKey);
            value_MessagingTestTool_TormeraView = config.GetInt(key_MessagingTestTool_TormeraView);
            value_MessagingTestTool_ProductId = config.GetInt(key_MessagingTestTool_ProductId);
            value_MessagingTestTool_RegistrationType = config.GetInt(key_MessagingTestTool_RegistrationType);
            value_MessagingTestTool_PollNotifierFlag = config.Is(key_MessagingTestTool_PollNotifierFlag);
            value_BroadcastViewsCurrentTilesMode = config.GetInt(key_BroadcastViewsCurrentTilesMode);
            value_LastUsedArtists = config.GetString(key_LastUsedArtists);
            value_TormeraConcept_Type = config.GetInt(key_TormeraConcept_Type);
            value_TormeraConcept_Value = config.GetString(key_TormeraConcept_Value);
            value_LastUsedExportItem = config.GetInt(key_LastUsedExportItem);
            value_ViewServerInsteadOfDiscovery = config.GetString(key_ViewServerInsteadOfDiscovery);
            value_MessagingServerInsteadOfBuiltIn = config.GetString(key_MessagingServerInsteadOfBuiltIn);
            value_TormeraView = config.GetInt(key_TormeraView);
            value_ProductExpiredTime = config.GetString(key_ProductExpiredTime);
            value_ShowLoginDialogOnAppStart = config.Is(key_ShowLoginDialogOnAppStart);
            value_IsInMessagingTestToolMode = config.Is(key_IsInMessagingTestToolMode);
            value_TormeraNotifierBackupValue = config.GetString(key_TormeraNotifierBackupValue);
            value_TormeraEventsNetworkHost = config.GetString(key_TormeraEventsNetworkHost);
            value_XmppEncriptionEnabled = config.Is(key_XmppEncriptionEnabled);
            value_DebugSkipCountryUpdateFromServer = config.Is(key_DebugSkipCountryUpdateFromServer);
            value_CountryCodeFromServer = config.GetString(key_CountryCodeFromServer);
            value_CountryNameFromServer = config.GetString(key_CountryNameFromServer);
            value_LatitudeFromServer = config.GetString(key_LatitudeFromServer);
            value_LongitudeFromServer = config.GetString(key_LongitudeFromServer);
            value_TormeraDiscoveryServers = config.GetString(key_TormeraDiscoveryServers);
            value_TormeraServerEnableEncryption = config.Is(key_TormeraServerEnableEncryption);
            // The last read. A setting added to the class needs its own line here, or its field
            // stays at the type default in offline mode.
            value_ShowDebugInformationMenuItems = config.Is(key_ShowDebugInformationMenuItems);

        }

        /// <summary>
        /// Writes every field back with config.Set, in key-constant order, whether or not it
        /// changed. An offline instance therefore overwrites the store with its whole snapshot.
        /// Example: offline A loads ZoomFactor 100, Instance then sets 150, and A.SaveToConfig()
        /// writes 100 back. On an online instance, a field that was never read or written still
        /// holds its type default, and that default is what gets written.
        /// </summary>
        public void SaveToConfig()
        {
            // If a Set call throws, the writes before it have already happened and those after it
            // have not, so the store can end up partly updated.
            config.Set(key_Language, value_Language);
            config.Set(key_AnonymousLoginUsername, value_AnonymousLoginUsername);
            config.Set(key_LoginUsername, value_LoginUsername);
            config.Set(key_LastLoginUsername, value_LastLoginUsername);
            config.Set(key_CurrentSkinName, value_CurrentSkinName);
            config.Set(key_StartTormeraNotifierWithWindows, value_StartTormeraNotifierWithWindows);
            config.Set(key_EtailEmail, value_EtailEmail);
            config.Set(key_EtailName, value_EtailName);
            config.Set(key_ShowCoverPicture, value_ShowCoverPicture);
            config.Set(key_IsRestartInProgress, value_IsRestartInProgress);
            config.Set(key_AppGuiTabView, value_AppGuiTabView);
            config.Set(key_AppFullScreen, value_AppFullScreen);
            config.Set(key_AppWidth, value_AppWidth);
            config.Set(key_AppHeight, value_AppHeight);
            config.Set(key_AppPositionX, value_AppPositionX);
            config.Set(key_AppPositionY, value_AppPositionY);
            config.Set(key_AppGuiState, value_AppGuiState);
            config.Set(key_AppGuiLeftButtonsVisible, value_AppGuiLeftButtonsVisible);
            config.Set(key_MinimizeToTray, value_MinimizeToTray);
            config.Set(key_HeightOfTabItemDisplay, value_HeightOfTabItemDisplay);
            config.Set(key_HeightOfMPItemDisplay, value_HeightOfMPItemDisplay);
            config.Set(key_MiniplayerWidth, value_MiniplayerWidth);
            config.Set(key_ItemDisplayOnlyRectLeft, value_ItemDisplayOnlyRectLeft);
            config.Set(key_ItemDisplayOnlyRectTop, value_ItemDisplayOnlyRectTop);
            config.Set(key_ItemDisplayOnlyRectWidth, value_ItemDisplayOnlyRectWidth);
            config.Set(key_ItemDisplayOnlyRectHeight, value_ItemDisplayOnlyRectHeight);
            config.Set(key_MarketingTormeraNotifier, value_MarketingTormeraNotifier);
            config.Set(key_MarketingTormeraStartEnd, value_MarketingTormeraStartEnd);
            config.Set(key_MarketingTormeraFooter, value_MarketingTormeraFooter);
            config.Set(key_ZoomFactor, value_ZoomFactor);
            config.Set(key_MessagingTestTool_Server, value_MessagingTestTool_Server);
            config.Set(key_MessagingTestTool_UserName, value_MessagingTestTool_UserName);
            config.Set(key_MessagingTestTool_Password, value_MessagingTestTool_Password);
            config.Set(key_MessagingTestTool_AppVersion, value_MessagingTestTool_AppVersion);
            config.Set(key_MessagingTestTool_LicenseKey, value_MessagingTestTool_LicenseKey);
            config.Set(key_MessagingTestTool_TormeraView, value_MessagingTestTool_TormeraView);
            config.Set(key_MessagingTestTool_ProductId, value_MessagingTestTool_ProductId);
            config.Set(key_MessagingTestTool_RegistrationType, value_MessagingTestTool_RegistrationType);
            config.Set(key_MessagingTestTool_PollNotifierFlag, value_MessagingTestTool_PollNotifierFlag);
            config.Set(key_BroadcastViewsCurrentTilesMode, value_BroadcastViewsCurrentTilesMode);
            config.Set(key_LastUsedArtists, value_LastUsedArtists);
            config.Set(key_TormeraConcept_Type, value_TormeraConcept_Type);
            config.Set(key_TormeraConcept_Value, value_TormeraConcept_Value);
            config.Set(key_LastUsedExportItem, value_LastUsedExportItem);
            config.Set(key_ViewServerInsteadOfDiscovery, value_ViewServerInsteadOfDiscovery);
            config.Set(key_MessagingServerInsteadOfBuiltIn, value_MessagingServerInsteadOfBuiltIn);
            config.Set(key_TormeraView, value_TormeraView);
            config.Set(key_ProductExpiredTime, value_ProductExpiredTime);
            config.Set(key_ShowLoginDialogOnAppStart, value_ShowLoginDialogOnAppStart);
            config.Set(key_IsInMessagingTestToolMode, value_IsInMessagingTestToolMode);
            config.Set(key_TormeraNotifierBackupValue, value_TormeraNotifierBackupValue);
            config.Set(key_TormeraEventsNetworkHost, value_TormeraEventsNetworkHost);
            config.Set(key_XmppEncriptionEnabled, value_XmppEncriptionEnabled);
            config.Set(key_DebugSkipCountryUpdateFromServer, value_DebugSkipCountryUpdateFromServer);
            config.Set(key_CountryCodeFromServer, value_CountryCodeFromServer);
            config.Set(key_CountryNameFromServer, value_CountryNameFromServer);
            config.Set(key_LatitudeFromServer, value_LatitudeFromServer);
            config.Set(key_LongitudeFromServer, value_LongitudeFromServer);
            config.Set(key_TormeraDiscoveryServers, value_TormeraDiscoveryServers);
            config.Set(key_TormeraServerEnableEncryption, value_TormeraServerEnableEncryption);
            // The last write. It must cover the same keys as LoadFromConfig, or an offline
            // instance silently drops changes to any key left out.
            config.Set(key_ShowDebugInformationMenuItems, value_ShowDebugInformationMenuItems);
        }

        /// <summary>
        /// Assigns the registered defaults through the public setters rather than the fields. On an
        /// online instance each assignment is an immediate store write, 61 in all. On an offline
        /// instance only the fields change, and SaveToConfig is still needed to persist them. The
        /// literals duplicate those in RegisterConfigValues and must be edited together.
        /// </summary>
        public void ResetToDefaults()
        {
            // Each assignment goes through its property's setter, so the onlineMode check in every
            // setter decides whether the store is written.
            Language = "en";
            AnonymousLoginUsername = "";
            LoginUsername = "";
            LastLoginUsername = "";
            CurrentSkinName = "";
            StartTormeraNotifierWithWindows = true;
            EtailEmail = "";
            EtailName = "";
            ShowCoverPicture = true;
            IsRestartInProgress = false;
            AppGuiTabView = -1;
            AppFullScreen = false;
            AppWidth = -1;
            AppHeight = -1;
            AppPositionX = -1;
            AppPositionY = -1;
            AppGuiState = 0;
            AppGuiLeftButtonsVisible = true;
            MinimizeToTray = false;
            HeightOfTabItemDisplay = 0;
            HeightOfMPItemDisplay = 0;
            MiniplayerWidth = 0;
            ItemDisplayOnlyRectLeft = 0;
            ItemDisplayOnlyRectTop = 0;
            ItemDisplayOnlyRectWidth = 0;
            ItemDisplayOnlyRectHeight = 0;
            MarketingTormeraNotifier = true;
            MarketingTormeraStartEnd = true;
            MarketingTormeraFooter = true;
            ZoomFactor = 100;
            MessagingTestTool_Server = "";
            MessagingTestTool_UserName = "";
            MessagingTestTool_Password = "";
            MessagingTestTool_AppVersion = "";
            MessagingTestTool_LicenseKey = "";
            MessagingTestTool_TormeraView = 0;
            MessagingTestTool_ProductId = 0;
            MessagingTestTool_RegistrationType = 0;
            MessagingTestTool_PollNotifierFlag = false;
            BroadcastViewsCurrentTilesMode = 1;
            LastUsedArtists = "";
            TormeraConcept_Type = -1;
            TormeraConcept_Value = "";
            LastUsedExportItem = -1;
            ViewServerInsteadOfDiscovery = "";
            MessagingServerInsteadOfBuiltIn = "";
            TormeraView = -1;
            ProductExpiredTime = "";
            ShowLoginDialogOnAppStart = false;
            IsInMessagingTestToolMode = false;
            TormeraNotifierBackupValue = "";
            TormeraEventsNetworkHost = "";
            XmppEncriptionEnabled = true;
            DebugSkipCountryUpdateFromServer = false;
            CountryCodeFromServer = "";
            CountryNameFromServer = "";
            LatitudeFromServer = "";
            LongitudeFromServer = "";
            // The same literal as in RegisterConfigValues. If either copy is changed alone, a
            // reset gives a different value from first registration.
            TormeraDiscoveryServers = "discovery.musicservice.example";
            TormeraServerEnableEncryption = true;
            // The last reset. A newly added setting needs an assignment here with the same default
            // it is registered with.
            ShowDebugInformationMenuItems = false;

        }
        
        /// <summary>
        /// Splits the key with ConfigChangeEventArgs.SplitKey and records only the uppercased scope
        /// part, discarding the variable part. If SplitKey returns false, the key adds nothing, and
        /// IsKeyMine recognises it only if another key with the same scope was recorded.
        /// </summary>
        private void AddMyKey(string key)
        {
            string scope, variable;
            if (ConfigChangeEventArgs.SplitKey(key, out scope, out variable))
            {
                // The scope is uppercased here to pair with the uppercasing of the queried key in
                // IsKeyMine, so the match ignores letter case.
                mySections.Add(scope.ToUpper());
            }
        }        

        /// <summary>
        /// Reports whether a key falls under any scope this instance recorded, by prefix match
        /// against mySections. It does not check that the exact key was registered; any key under a
        /// recorded scope returns true.
        /// </summary>
        public bool IsKeyMine(string key)
        {
            // Null or empty keys return false here, before ToUpper is reached, since calling it on
            // null would throw.
            if (string.IsNullOrEmpty(key))
                return false;

            // The key is uppercased once, outside the loop. ToUpper uses the current culture, the
            // same conversion AddMyKey applied when the scopes were stored.
            string keyUpper = key.ToUpper();
            foreach (string section in mySections)
            {
                // This is a prefix test only. If a recorded scope were "USER.COMMON", then
                // "user.common.Language" would match, and so would any longer key starting with
                // those characters, such as "USER.COMMONX.A". The loop returns on the first hit,
                // so HashSet iteration order does not change the result.
                if (keyUpper.StartsWith(section))
                    return true;
            }

            // Reached when mySections is empty, because RegisterConfigValues has not run on this
            // instance, or when no recorded scope is a prefix of the key.
            return false;
        }

        #endregion
    }
}
