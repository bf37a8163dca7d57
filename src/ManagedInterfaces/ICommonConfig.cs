namespace ManagedInterfaces
{
    /// <summary>
    /// Settings shared by all parts of the program, kept by the kernel's config store.
    /// </summary>
    public interface ICommonConfig
    {
        string getLoginPassword();
        void setLoginPassword(string password);
        bool getShowPinCategoriesWarningMessage();
        void setShowPinCategoriesWarningMessage(bool show);
        bool getDebugShowUnfilteredWishlistState();
        string getCommonAppDataPath();
    }
}
