/*
 * Declares four autostop kinds, three ways to combine sources and two wish sort orders. Each enum
 * counts from 0 in declaration order, so FilesCount, PreferMusicWebsites and ByOrder are the
 * defaults.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public enum WishlistAutostopType
    {
        FilesCount,
        Duration,
        EndTime,
        DataAmount
    }

    //-----------------------------------------------------------------------//

    public enum WishlistCombineSourcesMethodType
    {
        PreferMusicWebsites,
        PreferRadioAndAllowOverwrite,
        Balanced
    }

    public enum WishesSortMethod
    {
        ByOrder,
        Alphabetically
    }

    //-----------------------------------------------------------------------//
}
