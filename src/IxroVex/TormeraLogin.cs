/*
 * Tracks which account the application is signed in with, either a shared anonymous account or a
 * named one, and keeps config, session and UI model in step with it. The constructor derives the
 * anonymous credentials, restores the stored username and password or falls back to anonymous, and
 * updates TormeraLoginDataModel, but creates no session; firstLogin does that afterwards. Every
 * switch of account goes through setCurrentAccount, which persists the credentials, followed by
 * updateDataModelWithCurrentAccount. Password and Facebook sign-ins end in logIn, which creates a
 * session and drops back to anonymous on failure. Successful sign-ins and sign-outs notify
 * observers through notifyAllOnLoginChanged.
 */
using System;
using System.Windows;
using ManagedInterfaces;
using BelsaTra.Utils;
using IxroVex.TormeraSessions;
using IxroVex.TormeraServerAPI;
using IxroVex.Utils;
using ManagedConfig;
using IxroVex.ComAudi;
using IxroVex.TormeraSync;
using System.Diagnostics.Eventing.Reader;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace IxroVex
{
    public class TormeraLogin : ITormeraLogin, ITormeraLoginAccountProvider
    {
        #region TormeraLogin Implementation

        protected ICommonConfig commonConfig = null;
        protected TormeraLoginDataModel dataModel = null;

        /// <summary>
        /// Only subclasses can set this, and it stays null unless they do; it serves as the dialog
        /// title for the Facebook sign-up.
        /// </summary>
        protected string Title_TormeraAccount { private get; set; }

        public TormeraLogin(ICommonConfig icc)
        {
            commonConfig = icc;
            dataModel = TormeraLoginDataModel.Instance;

            initializeAnonymousAccount();

            // The anonymous credentials are registered as the session default before any account
            // is chosen.
            TormeraSession.Instance.setDefaultAuthenticationData(anonymousAccount.Username, anonymousAccount.Password);

            // A non-empty stored username means a named account was current when config was last
            // written, so its stored password is used to restore it.
            string loginedUsername = ManagedConfig.CommonConfig.Instance.LoginUsername;
            if (String.IsNullOrEmpty(loginedUsername))
            {
                setCurrentAccount(anonymousAccount);
            }
            else
            {
                string loginedPassword = commonConfig.getLoginPassword();
                setCurrentAccount(new TormeraLoginAccount(loginedUsername, loginedPassword, false));
            }
            updateDataModelWithCurrentAccount();
        }

        public virtual ITormeraLoginAccount getCurrentAccount()
        {
            return currentAccount;
        }

        public virtual void openLogInDialog()
        {
            if (dataModel.IsAnonymousLogin)
            {
                TormeraGUICallbacks.Action_OpenLoginDialog(this);
            }
        }
        public virtual void openSignUpFacebookDialog()
        {
            if (dataModel.IsAnonymousLogin)
            {
                tryLoginWithFacebook(Title_TormeraAccount, null);
            }
        }

        public virtual void firstLogin()
        {
            // On failure a named account falls back to anonymous; an anonymous account that fails
            // stays current with no retry.
            bool loginSuccesful = TormeraSession.Instance.createSessionForNewAccount(currentAccount, false);
            if (loginSuccesful)
            {
                updateDataModelWithCurrentAccount();
            }
            else if (!currentAccount.IsAnonymous)
            {
                loginAnonymously(false);
            }
        }

        #region Signing-in methods

        private string getErrorMessageKey(LoginErrorMessageType errorMessageType)
        {
            // NoError and any value not listed give an empty key, which makes logIn skip the error
            // dialog.
            switch (errorMessageType)
            {
                case LoginErrorMessageType.NoError:
                    break;
                case LoginErrorMessageType.Password:
                    return "Login_Message_InvalidPassword";
                case LoginErrorMessageType.Username:
                    return "Login_Message_InvalidAccount";
                case LoginErrorMessageType.Session:
                    return "Login_Message_SessionCreationError";
            }
            return String.Empty;
        }

        public virtual bool logIn(string username, string password, LoginErrorMessageType errorMessageType)
        {
            // Signing in is possible only from the anonymous state with internet available;
            // otherwise false is returned and nothing changes.
            if (dataModel.IsAnonymousLogin && !InternetStatus.Instance.NoInternetAvailable)
            {
                TormeraLoginAccount account = new TormeraLoginAccount(username, password, false);
                // The account becomes current, and its credentials are written to config, before
                // the session exists. A failure below overwrites this by switching back to
                // anonymous.
                setCurrentAccount(account);

                // The InternetStatus flag is raised only for the duration of session creation and
                // lowered right after.
                InternetStatus.Instance.DontSetNoInternetFlag_LoginInProgress = true;
                bool loginSuccesful = TormeraSession.Instance.createSessionForNewAccount(account, true);
                InternetStatus.Instance.DontSetNoInternetFlag_LoginInProgress = false;

                if (loginSuccesful)
                {
                    updateDataModelWithCurrentAccount();
                    notifyAllOnLoginChanged(true);
                }
                else
                {
                    string messageKey = getErrorMessageKey(errorMessageType);
                    string message = GUIUtils.GetStringResource(messageKey, "");
                    if (!String.IsNullOrEmpty(message))
                    {
                        TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialog.CombinedMainInstructionAndContent(message));
                    }

                    loginAnonymously(false);
                }

                return loginSuccesful;
            }
            return false;
        }

        private void loginAnonymously(bool keepData)
        {
            // Without internet this does nothing, so the current account and config stay as they
            // were.
            if (InternetStatus.Instance.NoInternetAvailable)
                return;

            setCurrentAccount(anonymousAccount);
            updateDataModelWithCurrentAccount();
            // Switching to anonymous also clears any Facebook login in the data model.
            dataModel.setFbLogin(String.Empty, false);
            TormeraSession.Instance.createSessionForNewAccount(anonymousAccount, keepData);
        }
        public virtual bool tryLoginWithFacebook(string title, Window parentWindow)
        {
            return doLoginWithFacebook(title, parentWindow, false, null);
        }

        private bool doLoginWithFacebook(string title, Window parentWindow, bool forceRemapExistingAccount, string previousAttemptFBAccessToken)
        {
            // An existing Facebook link counts as success without contacting the server.
            if (dataModel.IsFbLogined)
            {
                return true;
            }

            string fbAccessToken = null;
            // A retry reuses the token from the previous attempt, so no new token is requested.
            if (!String.IsNullOrEmpty(previousAttemptFBAccessToken))
            {
                fbAccessToken = previousAttemptFBAccessToken;
            }
            else
            {
                fbAccessToken = TormeraGUICallbacks.Action_GetFacebookAccessToken(title, false);
            }

            if (String.IsNullOrEmpty(fbAccessToken))
            {
                return false;
            }

            FacebookAPI.UpdateAccountResponse serverResponse = FacebookAPI.updateAccount(fbAccessToken, forceRemapExistingAccount);
            switch (serverResponse.type)
            {
                case FacebookAPI.UpdateAccountResponseType.Success:
                    if (dataModel.IsAnonymousLogin)
                    {
                        // From the anonymous state, the credentials the server returned are used
                        // to sign in. When already signed in, only the Facebook name is recorded.
                        return logIn(serverResponse.tormeraUsername, serverResponse.password, LoginErrorMessageType.Session);
                    }
                    else
                    {
                        dataModel.setFbLogin(serverResponse.fbUsername, false);
                        return true;
                    }
                case FacebookAPI.UpdateAccountResponseType.TokenExpired:
                case FacebookAPI.UpdateAccountResponseType.InvalidToken:
                    showErrorMessage(parentWindow, title, "Login_Message_FB_InvalidOrExpiredToken", System.Windows.MessageBoxButton.OK);
                    // Retries with a fresh token request. This repeats while the server rejects
                    // tokens and ends when no token is supplied.
                    return tryLoginWithFacebook(title, parentWindow);
                case FacebookAPI.UpdateAccountResponseType.FbUidAssignedToExistingAccount:
                    if (dataModel.IsAnonymousLogin)
                    {
                        // When anonymous, the Facebook account is tied to an existing account, so
                        // its password is asked for and used to sign in. When signed in, the user
                        // may choose to move the link to the current account, which reruns the
                        // flow with forceRemapExistingAccount and the same token.
                        return askForPasswordThenLogin(serverResponse.tormeraUsername, title, parentWindow);
                    }
                    else
                    {
                        if (forceRemapExistingAccount)
                        {
                            Logger.Instance().WriteLog(LogLevels.LOG_DETAILS, "Server error! facebook remap account must NOT return error 6!");
                        }
                        else
                        {
                            if (MessageBoxResult.Yes == showErrorMessage(parentWindow, title, "Login_Message_FB_AlreadyConnectedToAnotherAccount", MessageBoxButton.YesNo))
                            {
                                return doLoginWithFacebook(title, parentWindow, true, fbAccessToken);
                            }
                        }
                    }
                    return false;
                case FacebookAPI.UpdateAccountResponseType.FbEmailUsedInExistingAccount:
                    if (dataModel.IsAnonymousLogin)
                    {
                        if (MessageBoxResult.Yes == showErrorMessage(parentWindow, title, "Login_Message_FB_EmailAdressUsedInAnotherAccount", MessageBoxButton.YesNo))
                        {
                            if (askForPasswordThenLogin(serverResponse.tormeraUsername, title, parentWindow))
                            {
                                // After signing in to the existing account, the flow reruns with
                                // remapping forced. The data model is no longer anonymous by then,
                                // so a Success only records the Facebook name.
                                return doLoginWithFacebook(title, parentWindow, true, fbAccessToken);
                            }
                        }
                    }
                    else
                    {
                        Logger.Instance().WriteLog(LogLevels.LOG_DETAILS, "Server error! facebook remap account must NOT return error 15 if we were already logined!");
                    }
                    return false;
                case FacebookAPI.UpdateAccountResponseType.UnexpectedError:
                default:
                    break;
            }

            // UnexpectedError and any unlisted response end here with a generic message.
            showErrorMessage(parentWindow, title, "Login_Message_FB_UnknownError", MessageBoxButton.OK);
            return false;
        }

        private MessageBoxResult showErrorMessage(Window parentWindow, string title, string messageResourceKey, MessageBoxButton button)
        {
            if (parentWindow == null)
            {
                parentWindow = Application.Current.MainWindow;
            }
            string message = GUIUtils.GetStringResource(messageResourceKey, "");
            // A missing string resource shows nothing and returns Cancel, which every caller
            // treats as not Yes.
            if (message != "")
            {
                return System.Windows.MessageBox.Show(parentWindow, message, title, button, MessageBoxImage.Exclamation);
            }
            return MessageBoxResult.Cancel;
        }

        private bool askForPasswordThenLogin(string username, string title, Window parentWindow)
        {
            if (parentWindow == null)
            {
                parentWindow = Application.Current.MainWindow;
            }
            string password = TormeraGUICallbacks.Action_AskPassword(username, parentWindow);

            // A null password means the prompt was cancelled.
            if (password != null)
            {
                return logIn(username, password, LoginErrorMessageType.Password);
            }
            return false;
        }
        
        public virtual bool disconnectFb()
        {
            if (dataModel.IsFbLogined)
            {
                if (FacebookAPI.disconnectAccount())
                {
                    dataModel.setFbLogin(String.Empty, false);
                }
            }

            // Returns true whenever no Facebook link remains, including when none existed. A
            // failed server disconnect leaves the link in place and returns false.
            return !dataModel.IsFbLogined;
        }

        public virtual void signOut(IntPtr parentHwnd)
        {
            bool keepSyncData = false;
            // A zero handle signs out without asking and discards sync data. Otherwise the user is
            // asked, and a false answer cancels the sign-out.
            if (parentHwnd != IntPtr.Zero && !askUserHowToLogout(parentHwnd, ref keepSyncData))
                return;

            loginAnonymously(keepSyncData);
            notifyAllOnLoginChanged(keepSyncData);
        }

        protected virtual bool askUserHowToLogout(IntPtr parentHwnd, ref bool keepData)
        {
            // The base version always answers false, so with a window handle the sign-out proceeds
            // only in a subclass that overrides this.
            return false;
        }

        #endregion

        #endregion

        #region Additional methods

        public virtual bool isValidUsername(string username)
        {
            if (String.IsNullOrEmpty(username))
                return false;

            // Colons and both kinds of slash are rejected, for example "a/b" or "x:y"; any other
            // non-empty string is accepted.
            if (username.Contains(":"))
                return false;

            if (username.Contains("\\"))
                return false;

            if (username.Contains("/"))
                return false;

            return true;
        }

        #endregion

        #region Data-model and config synchro meths

        private void updateDataModelWithCurrentAccount()
        {
            dataModel.IsAnonymousLogin = currentAccount.IsAnonymous;
            // Anonymous sessions show an empty username rather than the configured anonymous one.
            dataModel.LoginedUsername = currentAccount.IsAnonymous ? String.Empty : currentAccount.Username;            
        }

        private void setCurrentAccount(ITormeraLoginAccount account)
        {
            currentAccount = account;

            // Storing an empty username makes the next construction restore the anonymous account;
            // the stored password is left as it was.
            if (account.IsAnonymous)
            {
                CommonConfig.Instance.LoginUsername = String.Empty;
            }
            else
            {       
                CommonConfig.Instance.LoginUsername = account.Username;
                commonConfig.setLoginPassword(account.Password);
            }
        }

        #endregion

        #region TormeraLoginAccountProvider Implementation

        public event Action<ITormeraLoginAccount, bool> TormeraAccountChanged;
        protected ITormeraLoginAccount currentAccount = null;
        protected ITormeraLoginAccount anonymousAccount = null;

        /// <summary>
        /// Observers are notified in order: user data events, subscribers of
        /// TormeraAccountChanged, then sync.
        /// </summary>
        private void notifyAllOnLoginChanged(bool keepSyncData)
        {
            UserDataEvents.AccountLogin(currentAccount.Username);


            Logger.Instance().WriteLog(LogLevels.LOG_SYSTEM, "TormeraLogin: notify TormeraSync on account change BEGIN");
            if (TormeraAccountChanged != null)
            {
                // keepSyncData is forwarded unchanged to both the subscribers and TormeraSync.
                TormeraAccountChanged(currentAccount, keepSyncData);
            }
            TormeraSync.TormeraSync.Instance().onAccountChanged(currentAccount, keepSyncData);
            Logger.Instance().WriteLog(LogLevels.LOG_SYSTEM, "TormeraLogin: notify TormeraSync on account change END");
        }

        protected string captchaChallenge = String.Empty;

        private void initializeAnonymousAccount()
        {
            string anonymousUsername = ManagedConfig.CommonConfig.Instance.AnonymousLoginUsername;
            // The anonymous password is derived from the configured username by getHashForUUID
            // rather than read from config.
            string anonymousPassword = TormeraLoginAccount.getHashForUUID(anonymousUsername);
            anonymousAccount = new TormeraLoginAccount(anonymousUsername, anonymousPassword, true);
        }
        #endregion
    }
}
