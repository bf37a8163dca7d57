/*
 * Declares six plain enums for GUI layout, LED state, options pages, media types, and music
 * universe item visibility and size. None has explicit values, so each counts up from 0 in
 * declaration order. MusicUniverseItemVisibility and MusicUniverseItemSize each have a member
 * called points, but the two are separate values.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public enum EGuiState
    {
        mvsTabsAndMP,
        mvsTabsOnly,
        mvsMPOnly
    }

    //-----------------------------------------------------------------------//

    public enum ELedState
    {
        None,
        YellowState,
        GreenState
    }

    //-----------------------------------------------------------------------//

    public enum EOptionsPages
    {
        General,
        Network,
        RadioAndWish,
        SearchPlugins,
        ConvertProcess,
        OutputAndMO,
        DRM,
        Anywhere,
        UISettings,
        AudioRecording
    }

    //-----------------------------------------------------------------------//

    public enum MediaTypes
    {
        Audio,
        Video,
        AudioAndVideo,
        Karaoke
    }

    //-----------------------------------------------------------------------//

    public enum MusicUniverseItemVisibility
    {
        picture,
        points,
    }

    //-----------------------------------------------------------------------//

    public enum MusicUniverseItemSize
    {
        /// <summary>
        /// largest is 0 and points is 10, so comparing the integer values ranks sizes in this
        /// declaration order, largest first.
        /// </summary>
        largest,
        large,
        medium7,
        medium6,
        medium5,
        medium4,
        medium3,
        medium2,
        medium1,
        small,
        points,
    }

    //-----------------------------------------------------------------------//
}
