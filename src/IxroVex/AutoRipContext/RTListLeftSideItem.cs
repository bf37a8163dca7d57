/*
 * Left-pane label that takes its count from the label and flags genre labels; isSameGenre matches
 * only genre items, by name, ignoring case.
 */
using System;
using jData.broadcast;
using IxroVex.Utils;

namespace IxroVex.AutoRipContext
{
    public class RTListLeftSideItem : RTListLabelItem
    {
        public RTListLeftSideItem(Label lbl)
            : base(lbl)
        {
            Count = lbl.count;
            IsGenre = (lbl is Genre);
        }

        public bool IsGenre { get; private set; }

        public bool isSameGenre(string genreUid, string genreName)
        {
            return IsGenre && String.Compare(Name, genreName, true) == 0;
        }
    }
}
