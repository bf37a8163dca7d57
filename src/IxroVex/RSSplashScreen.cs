/*
 * Declares five server request kinds and a splash screen contract. The contract creates and
 * destroys the splash, sets its text and subtext, and sets a message id to broadcast.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//
    public enum ServerRequestType
    {
        refresh,
        home,
        search,
        navigate,
        add
    }

    public interface IRSSplashScreen
    {
        void splashCreate(string imagePath, bool showSplashScreen);
        bool splashDestroy();
        void setIdMessageToBroadcast(uint id);
        void splashText(string text);
        void splashSubText(string text);
    }
}
