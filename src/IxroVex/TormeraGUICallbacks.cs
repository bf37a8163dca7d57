/*
 * Static collection of hooks through which code outside the dialogs asks for user interaction such
 * as logins, license and activation dialogs, tagging choices and file-deletion prompts. Each field
 * starts null and is meant to be assigned by code that owns the actual windows; callers then
 * invoke the field instead of referencing a dialog class. The delegate types declared here fix
 * what each prompt returns, for example a string, a bool or a tagging choice. Because every member
 * is static, assigning a field affects all callers in the process at once.
 */
using IxroVex.AudioCutter;
using ManagedInterfaces;
using MOP;
using BelsaTra.RSControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace IxroVex
{
    public class TormeraGUICallbacks
    {
        /// <summary>
        /// Takes the dialog title and returns the name entered as a string.
        /// </summary>
        public delegate string AskNewWishlistName(string dialogTitle);
        /// <summary>
        /// Has no initializer, so like the other fields it is null until assigned; it receives an
        /// audio cutter data model and returns a Boolean.
        /// </summary>
        public static Func<AudioCutterDataModel, Boolean> Action_AudioCutter;
        public delegate string AskPasswordForTormeraUser(string username, Window parentWindow);
        public delegate string GetFacebookAccessTokenDelegate(string title, bool showTokenExpiredMessage);
        /// <summary>
        /// Receives the login object and the owner window and returns a bool.
        /// </summary>
        public delegate bool CreateNewUserAndLogInDelegate(ITormeraLogin al, Window owner);
        public delegate bool ShowSpecialEtailDialogDelegate();
        public delegate bool MoAskDeleteFilesDelegate(MOP.MoAskDeleteFilesDialogViewModel viewModel);
        public delegate void MoShowWillDeleteLastDuplicateMsg();
        /// <summary>
        /// Receives the duplicate path records for search results and returns the dialog result
        /// chosen by the user.
        /// </summary>
        public delegate WPFDialogResult ShowSearchResultsDuplicatesInfo_Delegate(IEnumerable<DuplicateFilesPathsInfo> duplicatesInfo);

        public delegate TagsViewModel AutotagMovie(MovieAutotaggingParams taggingParams);
        public delegate AutoTagging.TagsSearchMethodType SelectTagSearchMethodDelegate(AutoCompleteTags_SelectTagSearchMethodDialog_DataModel dm);
        public delegate AutoTagging.ApplyTagsMethodType SelectApplyTagsMethodDelegate(AutoCompleteTags_SelectApplyTagsMethodDialog_DataModel dm);

        /// <summary>
        /// Returns the progress dialog outcome and also receives the autotagger instance alongside
        /// the dialog data model.
        /// </summary>
        public delegate AutoTagging.ProgressDialogResultType LaunchAutotaggerProgressDialogDelegate(AutoCompleteTags_ProgressDialog_DataModel dm, IMoAutotagger autotagger);
        public delegate AutoTagging.UseSingleFileResultType ShowNewTagsFromInternetDialogDelegate(AutoCompleteTags_NewTagsDialog_DataModel dm);
        public delegate bool ShowManualTagsSearchDialogDelegate(AutoCompleteTags_ManualTagsSearchDialog_DataModel dm);

        /// <summary>
        /// Takes a single string argument and returns nothing.
        /// </summary>
        public static Action<String> Action_ShowFeatureActivationDlg = null;
        public static Action<ITormeraLogin> Action_OpenLoginDialog = null;
        public static Action<ITormeraLogin, String, String> Action_ShowLoginDialogWithAboKey = null;
        //The owner in this case will almost always what GetWindowForDialog detects anyway, but just as precaution, it should stay as a parameter.
        //Otherwise it will lose focus on this dialog and leave the invisible parent window running until the atril dialog is closed, making
        //it look like tormera is frozen when its not from an user's perspective.
        public static CreateNewUserAndLogInDelegate Action_CreateNewUserAndLogIn = null;
        /// <summary>
        /// Takes a title and a flag for showing the token-expired message, and returns a token
        /// string.
        /// </summary>
        public static GetFacebookAccessTokenDelegate Action_GetFacebookAccessToken = null;
        public static AskPasswordForTormeraUser Action_AskPassword = null;
        public static Action<LicenseEditDialogParams> Action_ShowLicenseEditDialog = null;
        public static Action Action_ChangeEncodingProfileDialog = null;
        /// <summary>
        /// Action_ShowCaptureAudioSettingsDialog: the bool means "deviceChanged"
        /// </summary>
        public static Action<Boolean> Action_ShowCaptureAudioSettingsDialog = null;
        public static Action Action_ShowCaptureVideoSettingsDialog = null;
        /// <summary>
        /// Receives the local player plugin manager together with a bool flag.
        /// </summary>
        public static Action<ILocalPlayerPluginManaged, bool> Action_ShowPluginActivitiesDialog = null;
        public static MoAskDeleteFilesDelegate Action_MoAskDeleteFiles = null;
        public static MoShowWillDeleteLastDuplicateMsg Action_MoShowWillDeleteLastDuplicateMsg = null;
        public static Action<string> Action_ManageDuplicates = null;
        public static AutotagMovie Action_AutotagMovie = null;
        /// <summary>
        /// Receives the license edit parameters plus an extra bool flag, unlike
        /// Action_ShowLicenseEditDialog.
        /// </summary>
        public static Action<LicenseEditDialogParams, bool> Action_ShowProductActivationDialog = null;
        public static ShowSpecialEtailDialogDelegate Action_ShowSpecialEtailDialog = null;
        public static SelectTagSearchMethodDelegate Action_SelectTagSearchMethod = null;
        public static SelectApplyTagsMethodDelegate Action_SelectApplyTagsMethod = null;
        public static LaunchAutotaggerProgressDialogDelegate Action_LaunchAutotaggerProgressDialog = null;
        public static ShowNewTagsFromInternetDialogDelegate Action_ShowNewTagsFromInternetDialog = null;
        public static ShowManualTagsSearchDialogDelegate Action_ShowManualTagsSearchDialog = null;
        public static Action Action_ShowAbout = null;
        public static Action<ObservableCollection<PluginsManager.IPluginImportedItem>> ActionImportPluginInfoDlg = null;
        public static Action<string> Action_ImportUserTv;
        public static Action<ITormeraInterfaces> Action_ShowWishlistSettingsDialogFromOptions = null;
        public static ShowSearchResultsDuplicatesInfo_Delegate Action_ShowSearchResultsDuplicatesInfo = null;
        /// <summary>
        /// The bool argument is forwarded unchanged to whatever implementation is assigned.
        /// </summary>
        public static Action<Boolean> Action_RefreshCurrentSearch = null;
        public static AskNewWishlistName Action_AskNewWishlistName = null;
    }
}
