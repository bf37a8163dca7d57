using System;
using jData.broadcast;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Fixed text entry that cannot be navigated; its count starts at Int32.MinValue until it is
    /// set.
    /// </summary>
    public class RTListStaticItem : RTListItem
    {
        /// <summary>
        ///     text of item
        /// </summary>
        private string name;
        /// <summary>
        ///     count of e.g #-albums stored for displayed artist
        /// </summary>
        private int count = Int32.MinValue;

        /// <summary>
        ///     constructor
        /// </summary>
        public RTListStaticItem(Label lbl)
            : base(lbl)
        {
            name = lbl.text;
        }

        /// <summary>
        ///     getter to name of list-item (display-text)
        /// </summary>
        public override string Name
        {
            get { return name; }

            set
            {
                if (name != value)
                {
                    name = value;
                    Notify("Name");
                }
            }
        }

        public override bool IsNavigable { get { return false; } }

        /// <summary>
        ///     getter/setter to count of albums of artist
        /// </summary>
        public int Count
        {
            get { return count; }
            set
            {
                if (count != value)
                {
                    count = value;
                    Notify("Count");
                    // Name is also announced, since the shown text may include the count.
                    Notify("Name");
                }
            }
        }
    }
}
