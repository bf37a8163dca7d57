using System;

// Types that appear only in the signatures of the TormeraGUICallbacks hooks.
namespace IxroVex.AudioCutter
{
    public class AudioCutterDataModel
    {
    }
}

namespace MOP
{
    public class MoAskDeleteFilesDialogViewModel
    {
    }
}

namespace IxroVex
{
    public enum WPFDialogResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }

    public class DuplicateFilesPathsInfo
    {
    }

    public class MovieAutotaggingParams
    {
    }

    public static class AutoTagging
    {
        public enum TagsSearchMethodType { }
        public enum ApplyTagsMethodType { }
        public enum ProgressDialogResultType { }
        public enum UseSingleFileResultType { }
    }

    public class AutoCompleteTags_SelectTagSearchMethodDialog_DataModel
    {
    }

    public class AutoCompleteTags_SelectApplyTagsMethodDialog_DataModel
    {
    }

    public class AutoCompleteTags_ProgressDialog_DataModel
    {
    }

    public class AutoCompleteTags_NewTagsDialog_DataModel
    {
    }

    public class AutoCompleteTags_ManualTagsSearchDialog_DataModel
    {
    }

    public static class PluginsManager
    {
        public interface IPluginImportedItem
        {
        }
    }

    /// <summary>
    /// A skin as offered in the options: its name in config and the name shown to the user.
    /// </summary>
    public class SkinFrameStrings
    {
        public SkinFrameStrings(string skinName, string displayedValue)
        {
            SkinName = skinName;
            DisplayedValue = displayedValue;
        }

        public string SkinName { get; private set; }
        public string DisplayedValue { get; private set; }
    }

    /// <summary>
    /// A zoom step as offered in the options: the percent stored in config and the text shown.
    /// </summary>
    public class ZoomFactorStrings
    {
        public ZoomFactorStrings(int percent, string displayedValue)
        {
            Percent = percent;
            DisplayedValue = displayedValue;
        }

        public int Percent { get; private set; }
        public string DisplayedValue { get; private set; }
    }
}
