/*
 * Posts a drag-and-drop operation to the server. DropItems packs the dragged items and the target
 * into one post body and returns the request unsent. The nested classes carry the functionality,
 * resource string and optional subresource that identify each source item and the target.
 * DropTargetItem adds the item id and position for a drop onto an item.
 */
using System.Collections.Generic;

namespace IxroVex.TormeraServerAPI
{
    public class DragAndDropAPI : TormeraServerBaseAPI
    {
        public DragAndDropAPI(TormeraServerBaseAPI apiBase) : base(apiBase) { }

        private static string FUNCTIONALITY = "draganddrop";

        public static DragAndDropAPI DropItems(List<DragSourceItem> dragSourceItems, DropTarget dropTarget)
        {
            var postData = new Dictionary<string, object>();
            postData.Add("dragSourceItems", dragSourceItems);
            // The key is chosen by runtime type. A DropTargetList goes under dropTargetList, and
            // any other DropTarget, including a plain one, goes under dropTargetItem.
            if (dropTarget is DropTargetList)
            {
                postData.Add("dropTargetList", dropTarget);
            }
            else
            {
                postData.Add("dropTargetItem", dropTarget);
            }
            return new DragAndDropAPI(POST(FUNCTIONALITY, "draganddrop/drop/", postData, false));
        }

        public enum eDropPosition
        {
            before,
            on,
            after
        };

        public class DropTarget
        {
            public string functionality;
            public string resource;
            public string subresource = null;

            /// <summary>
            /// The resource type is stored as its string form from getResourceString, as
            /// DragSourceItem also does.
            /// </summary>
            public DropTarget(string functionality, ResourceType resourceType, string subresource)
            {
                this.functionality = functionality;
                this.resource = getResourceString(resourceType);
                this.subresource = subresource;
            }
        }

        public class DropTargetList : DropTarget
        {
            public DropTargetList(string functionality, ResourceType resourceType, string subresource) : base(functionality, resourceType, subresource) { }
        }

        public class DropTargetItem : DropTarget
        {
            public string itemId;
            /// <summary>
            /// position is a free string; nothing here ties it to eDropPosition.
            /// </summary>
            public string position;

            public DropTargetItem(string functionality, ResourceType resourceType, string subresource, string itemId, string position) : base(functionality, resourceType, subresource)
            {
                this.itemId = itemId;
                this.position = position;
            }
        }

        public class DragSourceItem
        {
            public string functionality;
            public string resource;
            public string subresource = null;
            public string itemId;

            public DragSourceItem(string functionality, ResourceType resourceType, string subresource, string itemId)
            {
                this.functionality = functionality;
                this.resource = getResourceString(resourceType);
                this.subresource = subresource;
                this.itemId = itemId;
            }
        }
    }
}
