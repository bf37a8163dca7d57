/*
 * Left-pane item built from a label, with no members of its own.
 */
using jData.broadcast;

namespace IxroVex.AutoRipContext
{
    public class RTListLeftSideOwnItem : RTListLeftSideItem
    {
        public RTListLeftSideOwnItem(Label lbl)
            : base(lbl)
        {
        }
    }
}
