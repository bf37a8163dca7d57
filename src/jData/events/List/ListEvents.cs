namespace jData.events.List
{
    /// <summary>
    /// Base of the events that change a list of a living resource.
    /// </summary>
    public class ListAPIEventBase : LivingAPIEventBase
    {
        public System.Collections.Generic.List<int> itemIds { get; set; }
    }

    public class ReplaceItems : ListAPIEventBase
    {
        public System.Collections.Generic.List<jData.CommonDataListItem> data { get; set; }
    }

    public class InsertItems : ListAPIEventBase
    {
        public int? predecessorItemID { get; set; }
        public System.Collections.Generic.List<jData.CommonDataListItem> data { get; set; }
    }

    public class DeleteItems : ListAPIEventBase
    {
    }

    public class RefreshList : ListAPIEventBase
    {
    }
}
