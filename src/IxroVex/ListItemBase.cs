using System.Linq;
using SolneTor;
using jData;

namespace IxroVex
{
    /// <summary>
    /// ListItem wrapper to create concrete ListItem wrappers from..
    /// </summary>
    public class ListItemBase : GlobalPlayer.PlayableItem
    {
        /// <summary>
        /// Every wrapper starts as not preferred and selectable; subclasses override IsSelectable
        /// where a list entry must not be picked.
        /// </summary>
        public ListItemBase(jData.ListItem listItem) : base()
        {
            JDataListItem = listItem;
            IsPreferred = false;
            IsSelectable = true;
        }

        /// <summary>
        /// The wrapped object.
        /// </summary>
        public jData.ListItem JDataListItem { get; protected set; }

        /// <summary>
        /// is this the list item the user re-enters when quitting the list to the prior list?
        /// </summary>
        public bool IsPreferred { get; set; }
        /// <summary>
        /// is this ListItem selectable?
        /// </summary>
        public virtual bool IsSelectable { get; set; }
    }
}
