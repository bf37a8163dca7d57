/*
 * Holds the login state the UI binds to: whether the session is anonymous, the signed-in name, and
 * the Facebook link. A single shared instance is created in the static constructor, and other code
 * reads and updates it through Instance. Setters go through SetAndNotify from BindableObject,
 * while derived properties such as SignInButtonState and Is_NOT_FbLogined have no fields of their
 * own.
 */
using ManagedInterfaces;
using System;

namespace IxroVex
{
    public class TormeraLoginDataModel : BindableObject
    {
        public static TormeraLoginDataModel Instance { get; private set; }

        static TormeraLoginDataModel()
        {
            Instance = new TormeraLoginDataModel();
        }

        private TormeraLoginDataModel() { }

        /// <summary>
        /// The copy is detached, so changing it leaves Instance untouched.
        /// </summary>
        public static TormeraLoginDataModel createTemporaryCopyOfInstance()
        {
            TormeraLoginDataModel dataModelCopy = new TormeraLoginDataModel();

            dataModelCopy.IsAnonymousLogin = Instance.IsAnonymousLogin;
            dataModelCopy.LoginedUsername = Instance.LoginedUsername;

            dataModelCopy.FbLoginUsername = Instance.FbLoginUsername;
            dataModelCopy.IsFbLogined = Instance.IsFbLogined;
            dataModelCopy.IsFbLoginTemporary = Instance.IsFbLoginTemporary;

            return dataModelCopy;
        }

        private bool isAnonymousLogin = true;
        public bool IsAnonymousLogin
        {
            get
            {
                return isAnonymousLogin;
            }
            set
            {
                // SignInButtonState is named as well because its value is derived from this field.
                SetAndNotify(ref isAnonymousLogin, value, "IsAnonymousLogin", "SignInButtonState");                
            }
        }

        public int SignInButtonState
        {
	        get {
                // This is 0 while anonymous and 1 when signed in with a named account.
                return IsAnonymousLogin ? 0 : 1;
            }
        }

        private string loginedUsername;
        public string LoginedUsername
        {
            get
            {
                return loginedUsername;
            }
            set
            {
                SetAndNotify(ref loginedUsername, value, "LoginedUsername");
            }
        }

        private string fbLoginedUsername;
        public string FbLoginUsername
        {
            get
            {
                return fbLoginedUsername;
            }
            set
            {
                SetAndNotify(ref fbLoginedUsername, value, "FbLoginUsername");
            }
        }

        private bool isFbLogined = false;
        public bool IsFbLogined
        {
            get { return isFbLogined; }
            private set { SetAndNotify(ref isFbLogined, value, "IsFbLogined", "Is_NOT_FbLogined"); }
        }
        public bool Is_NOT_FbLogined { get { return !IsFbLogined; } }


        private bool isFbLoginTemporary = false;
        public bool IsFbLoginTemporary
        {
            get { return isFbLoginTemporary; }
            // Unlike the other properties, this setter raises no change notification.
            private set { isFbLoginTemporary = value; }
        }

        public void setFbLogin(string fbUsername, bool isFbTemporary)
        {
            // A null or empty name clears all three values and ignores isFbTemporary.
            if (String.IsNullOrEmpty(fbUsername))
            {
                IsFbLogined = false;
                FbLoginUsername = String.Empty;
                IsFbLoginTemporary = false;
            }
            else
            {
                IsFbLogined = true;
                FbLoginUsername = fbUsername;
                IsFbLoginTemporary = isFbTemporary;
            }
        }
    }
}
