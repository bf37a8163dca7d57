/*
 * Holds the broadcastdisplay functionality name and three resource name constants; it has no
 * request factories, and its constructor is private.
 */
namespace IxroVex.TormeraServerAPI
{
    public class BroadcastDisplayAPI : TormeraServerBaseAPI
    {
        public static string FUNCTIONALITY = "broadcastdisplay";
				public static string RESOURCE_ITEMDISPLAY = "ItemDisplay";
				public static string RESOURCE_CURRENTPLAYINGITEM = "CurrentPlayingItem";
				public static string RESOURCE_MUSICORGANIZER = "MusicOrganizer";

        private BroadcastDisplayAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
        { }
    }
}
