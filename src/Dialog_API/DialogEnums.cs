using System;

namespace Dialog_API
{
    public enum eDialog_Type
    {
        buynow,
        custom_dialog,
        enter_license,
        bubble
    }

    public enum eDialogStyle_Type
    {
        Frameless,
        HeaderOnly,
        HeaderAndFooter
    }

    public enum eDialogPos_Type
    {
        Arbitrary,
        CenterTormera,
        RelativeTormera,
        RelativeDesktopTopLeft,
        RelativeDesktopBottomRight,
        CenterDesktop
    }

    public enum eDialogSize_Type
    {
        FixedSize,
        Resizeable,
        CoverTormera,
        FullScreen
    }

    /// <summary>
    /// Why the client reports to the server; several reasons can be combined.
    /// </summary>
    [Flags]

    public enum eUpdateAvailableResults
    {
        EmergencyUpdate,
        FreeUpdate
    }

    public enum ePickDialog
    {
        pickUpdate,
        pickBuyNow,
        pickAdditional
    }

    public enum eActionDescription_Type
    {
        DoNothing,
        Start_or_Show_Tormera,
        OpenBrowser,
        OpenDefaultBrowser,
        ShowDialogByDescription,
        BroadcastNavigation,
        MusicSearchArtist,
        MusicSearchArtistTrack,
        MusicSearchCompilation
    }
}
