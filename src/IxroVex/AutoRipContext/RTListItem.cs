/*
 * Base list entry that copies identity, grouping, navigation and drag-and-drop settings from a
 * jData list item and exposes virtual display flags with neutral defaults for subclasses to
 * override.
 */
using System.Collections.Generic;
using System.Windows;
using IxroVex.Utils;
using SolneTor;



namespace IxroVex.AutoRipContext
{
    public class RTListItem : ListItemBase
    {
        /// <summary>
        /// An item with no source: no navigation URL and no source class name, but usable as a drag
        /// source.
        /// </summary>
        public RTListItem()
            : base(null)
        {
            NavigationUrl = null;
            IsDragSource = true;
            JDataClassName = null;
        }

        /// <summary>
        /// Fields are copied only when a source is given; JDataClassName keeps the runtime type
        /// name of that source.
        /// </summary>
        public RTListItem(jData.ListItem lstItem) : base(lstItem)
        {
            if (lstItem != null)
            {
                ItemID = lstItem.itemID;
                GroupID = lstItem.groupID;
                NavigationUrl = lstItem.navigationURL;
                IsDragSource = lstItem.isDragSource;
                DropTargetForTypes = lstItem.dropTargetForTypes;
                JDataClassName = lstItem.GetType().FullName;
            }
        }

        public string ResourceName { get; set; }


        public string ViewPath { get; set; }


        /// <summary>
        ///     getter to name of list-item (display-text)
        /// </summary>
        public virtual string Name
        {
            // Default display text is empty and the setter discards values; subclasses that have a
            // name override both.
            get { return string.Empty; }
            set { }
        }

        public virtual bool IsNavigable { get { return true; } }
        public virtual bool IsVisible { get { return true; } set { } }
        public virtual bool IsWishHunting { get { return false; } set { } }
        public virtual bool IsDownloading { get { return false; } set { } }

        public List<string> DropTargetForTypes { get; set; }
        public bool IsDragSource { get; set; }

        public int ItemID { get; set; }
        public int GroupID { get; set; }

        public string NavigationUrl { get; set; }
        /// <summary>
        /// No display data by default; stream items override this.
        /// </summary>
        public override ItemDisplayData getDisplayItem() {
            return null;
        }

        public string JDataClassName { get; set; }

        public override string ToString()
        {
            return "ItemID:" + ItemID.ToString();
        }
    }
}
