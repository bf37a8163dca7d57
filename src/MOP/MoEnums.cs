/*
 * Enums for the music organizer tab: which tab is shown, the show filters (audio or video,
 * reviewed, recorded and others), the copy directions and a device's mode.
 */
using System;

namespace MOP
{
    public enum MoTab
    {
        TabMusic,
        TabMoviesAndEntertainment,
        TabFiles,
    }

    public enum EFilterTextType
    {
        FilterDefault,
    }

    public enum EShowAudioVideoType
    {
        ShowAll,
        ShowAudioOnly,
        ShowVideoOnly,
        ShowNonAudioVideoOnly,
    }

    public enum EShowTormeraMyMusicType
    {
        ShowAll,
        ShowTormeraOnly,
        ShowMyMusicOnly,
    }

    public enum EShowReviewedType
    {
        ShowAll,
        ShowReviewedOnly,
        ShowNotReviewedOnly,
    }

    public enum EShowRecordedType
    {
        ShowAll,
        ShowRecordedOnly,
        ShowNotRecordedOnly,
    }

    /// <summary>
    /// Which copy directions are possible; tested bitwise.
    /// </summary>
    [Flags]
    public enum EImportExport
    {
        /// <summary>
        /// Zero has no bit set, so a bitwise test for Export on NoImportExport is false.
        /// </summary>
        NoImportExport = 0,
        Export = 1,
    }

    /// <summary>
    /// NotSet is the zero member, so a field of this type that is never assigned reads as NotSet,
    /// just as each EShow enum defaults to ShowAll.
    /// </summary>
    public enum DeviceModeType
    {
        NotSet,
        ImportExport,
        ExportOnlyDevice,
    }
}
