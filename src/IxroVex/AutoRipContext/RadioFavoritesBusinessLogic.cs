/*
 * Sends the user's changes to the radio favorites and blacklist lists to the server, and shows a
 * newly added manual station in the UI. Each public method builds one request from RadioAPI,
 * BroadcastAPI or DragAndDropAPI and calls Request on the calling thread. Only AddManualStation
 * reads the response. It hands the UI update to the dispatcher instead of running it in place. The
 * two blacklist methods turn list items into server IDs through GetItemsIdAndResourceName, and get
 * their request parameters from the shared RTBusinessLogic's QBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;

using BelsaTra.Utils;

using IxroVex.TormeraServerAPI;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Business Logic class for radio favorites
    /// </summary>
    public class RadioFavoritesBusinessLogic
    {
        /// <summary>
        /// Supplies the QBuilder that turns a resource name into the parameter set sent with
        /// blacklist requests.
        /// </summary>
        private RTBusinessLogic _radioBusinessLogic = null;
        private AutoRipServerListParser _dataParser = null;

        /// <summary>
        /// Holds the most recent request object; each manual-add or blacklist call overwrites it,
        /// so it never refers to more than the last request.
        /// </summary>
        private BroadcastAPI _broadcastAPI = null;

        public RadioFavoritesBusinessLogic(RTBusinessLogic radioBusinessLogic)
        {
            _radioBusinessLogic = radioBusinessLogic;

            _dataParser = new AutoRipServerListParser();
        }

        public void AddManualStation(Dictionary<string, object> manualStationParams)
        {
            _broadcastAPI = RadioAPI.ManualAddFavStation(manualStationParams);
            // The response is only used if it is a dictionary with a string "streamUID"; any other
            // shape, a missing key or a null value ends the method silently with nothing shown.
            object response = _broadcastAPI.Request();
            if (response is Dictionary<string, object>)
            {
                Dictionary<string, object> resSaveResponses = response as Dictionary<string, object>;
                if (resSaveResponses.ContainsKey("streamUID"))
                {
                    object newStationStreamUID = resSaveResponses["streamUID"];
                    if (newStationStreamUID != null && newStationStreamUID is string)
                    {
                        // BeginInvoke queues the call at Background priority and returns at once,
                        // so AddManualStation finishes before the station is displayed; the lambda
                        // captures the UID string read above.
                        UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                            new Action(delegate()
                            {
                                MOP.RadioStationsManager.showStationInItemDisplay(newStationStreamUID as string);
                            }
                        ));
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a null or empty list and then leaves resource unchanged. Otherwise only
        /// RTListServerItem entries give IDs, but resource always comes from the first item.
        /// Example: [server 5, plain item, server 9] gives [5, 9], while a list of plain items
        /// gives an empty list.
        /// </summary>
        private List<int> GetItemsIdAndResourceName(List<RTListItem> items, ref string resource)
        {
            List<int> itemIDs = null;

            if (items != null && items.Count > 0)
            {
                itemIDs = items.OfType<RTListServerItem>().Select(p => p.ItemID).ToList();
                resource = items[0].ResourceName;
            }
            
            return itemIDs;
        }

        /// <summary>
        /// Reorders one station relative to another within the "data" subresource; moveBefore picks
        /// the before or after drop position, sent as the enum member's name.
        /// </summary>
        public void MoveStation(int itemIdSource, int itemIdTarget, bool moveBefore)
        {
            List<int> itemIdToMove = new List<int>();
            itemIdToMove.Add(itemIdSource);

            DragAndDropAPI.eDropPosition targetDropPosition = moveBefore ? DragAndDropAPI.eDropPosition.before : DragAndDropAPI.eDropPosition.after;

            List<DragAndDropAPI.DragSourceItem> sourceItems = new List<DragAndDropAPI.DragSourceItem>
            {
                new DragAndDropAPI.DragSourceItem("broadcast", TormeraServerBaseAPI.ResourceType.Radio, "data", itemIdSource.ToString())
            };
            DragAndDropAPI.DropTargetItem targetItem = new DragAndDropAPI.DropTargetItem("broadcast", TormeraServerBaseAPI.ResourceType.Radio,
                                                                       "data", itemIdTarget.ToString(), targetDropPosition.ToString());
            DragAndDropAPI.DropItems(sourceItems, targetItem).Request();
        }

        /// <summary>
        /// Drops the source station "on" the target item instead of before or after it; the caller
        /// chooses both subresources.
        /// </summary>
        public void AddStationByDragAndDrop(int serverItemIdSource, int favListItemIdTarget, string source_subresource, string target_subresource)
        {
            List<DragAndDropAPI.DragSourceItem> sourceItems = new List<DragAndDropAPI.DragSourceItem>
            {
                new DragAndDropAPI.DragSourceItem("broadcast", TormeraServerBaseAPI.ResourceType.Radio, source_subresource, serverItemIdSource.ToString())
            };

            DragAndDropAPI.eDropPosition dropPosition = DragAndDropAPI.eDropPosition.on;
            DragAndDropAPI.DropTargetItem targetItem = new DragAndDropAPI.DropTargetItem("broadcast", TormeraServerBaseAPI.ResourceType.Radio,
                target_subresource, favListItemIdTarget.ToString(), dropPosition.ToString());

            DragAndDropAPI.DropItems(sourceItems, targetItem).Request();
        }

        public void AddStationsBlackList(List<RTListItem> items)
        {
            string resource = null;
            List<int> itemIDs = GetItemsIdAndResourceName(items, ref resource);

            // No request is sent unless at least one server item ID was found and the first item
            // had a non-empty resource name.
            if (itemIDs != null && itemIDs.Count > 0 && !String.IsNullOrEmpty(resource))
            {
                var methodParams = _radioBusinessLogic.QBuilder.GetResourceAndTilesParams(resource);

                _broadcastAPI = BroadcastAPI.AddStreamIDsBlacklist(itemIDs, methodParams);
                _broadcastAPI.Request();
            }
        }

        public void RemoveStationsFromBlackList(List<RTListItem> items)
        {
            string resource = null;
            List<int> itemIDs = GetItemsIdAndResourceName(items, ref resource);

            // Same guard as AddStationsBlackList: a list with no server items, or with an empty
            // resource name, sends nothing.
            if (itemIDs != null && itemIDs.Count > 0 && !String.IsNullOrEmpty(resource))
            {
                var methodParams = _radioBusinessLogic.QBuilder.GetResourceAndTilesParams(resource);

                _broadcastAPI = BroadcastAPI.RemoveStreamIDsBlacklist(itemIDs, methodParams);
                _broadcastAPI.Request();
            }
        }
    }
}
