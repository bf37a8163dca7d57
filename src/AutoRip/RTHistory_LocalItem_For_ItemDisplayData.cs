namespace AutoRip
{
    /// <summary>
    /// Display data of a locally recorded history track (RTHistoryItem.getDisplayItem). It adds
    /// the path of the recorded file to the common item display data.
    /// </summary>
    public class RTHistory_LocalItem_For_ItemDisplayData : SolneTor.ItemDisplayData
    {
        public string FilePath { get; set; }
    }
}
