/*
 * Label for a pinned item that always reports itself navigable and visible, whatever IsVisible was
 * last set to.
 */
using jData.broadcast;

namespace IxroVex.AutoRipContext
{
    public class RTListPinbarItem : RTListLabelItem
    {
        public RTListPinbarItem(PinnedItem itm)
            : base(itm)
        { }

        public override bool IsNavigable
        {
            get { return true; }
        }

        public override bool IsVisible
        {
            get
            {
                return true;
            }
        }
    }
}
