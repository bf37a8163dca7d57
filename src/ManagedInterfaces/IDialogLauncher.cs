namespace ManagedInterfaces
{
    /// <summary>
    /// Opens the windows that the dialog API asks for.
    /// </summary>
    public interface IDialogLauncher
    {
        Dialog_API.IGenericDialogAPIWnd LaunchGenericDialogAPIWnd(Dialog_API.DialogSize size, Dialog_API.DialogPos pos, bool frameless);
        void LaunchBubble(string caption, string content, int durationMS, string nextActionID, string nextActionSource);

        /// <summary>
        /// Returns whether the user chose to go on to the buy-now page.
        /// </summary>
        bool LaunchPreBuyNowDialog(string landingPageCaption, string landingPageDisclaimer, string dialogCaption, string dialogContent, string checkboxText, string buyNowReason, string buyNowCloseButtonText);
        void Start_or_Show_Tormera();
        void CloseTormera();
    }
}
