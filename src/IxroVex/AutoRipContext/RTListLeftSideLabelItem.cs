/*
 * Left-pane item built from a label, adding nothing to its base.
 */
using jData.broadcast;

namespace IxroVex.AutoRipContext
{
    public class RTListLeftSideLabelItem : RTListLeftSideItem
    {
        public RTListLeftSideLabelItem(Label lbl)
            : base(lbl)
        {
        }
    }
}
