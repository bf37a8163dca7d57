/*
 * Left-pane item for a sub-genre label, adding nothing to its base.
 */
using jData.broadcast;

namespace IxroVex.AutoRipContext
{
    public class RTListLeftSideSubGenre : RTListLeftSideItem
    {
        public RTListLeftSideSubGenre(Label lbl)
            : base(lbl)
        {
        }
    }
}
