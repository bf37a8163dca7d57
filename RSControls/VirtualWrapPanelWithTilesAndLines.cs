using System;
using System.Windows;
using System.Windows.Controls;

namespace BelsaTra.RSControls
{
    /// <summary>
    /// Items panel for the tile views: places equally sized tiles in rows. The tile size is that
    /// of the largest item; while item sizes are not to be computed (for instance during a
    /// resize) the last tile size is kept.
    /// </summary>
    public class VirtualWrapPanelWithTilesAndLines : Panel
    {
        public enum WrapType
        {
            /// <summary>As many tiles in a row as fit; the last row takes the rest.</summary>
            NORMAL,
            /// <summary>The tiles are spread evenly, so all rows hold (nearly) the same count.</summary>
            EVEN_TILES_IN_ROW_AND_SAME_ROWS_COUNT_COLUMNS,
        }

        private Size tileSize = Size.Empty;
        private bool doNotComputeSizeOfItems;
        private HorizontalAlignment horizontalContentAlignment = HorizontalAlignment.Left;
        private WrapType wrapMode = WrapType.NORMAL;

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return horizontalContentAlignment; }
            set { horizontalContentAlignment = value; InvalidateArrange(); }
        }

        public WrapType WrapMode
        {
            get { return wrapMode; }
            set { wrapMode = value; InvalidateMeasure(); }
        }

        /// <summary>
        /// Stops (true) or resumes (false) measuring the items for the tile size. The reason is
        /// written to the trace.
        /// </summary>
        public void setDoNOTcomputeSizeOfItems(bool doNotCompute, string reason)
        {
            doNotComputeSizeOfItems = doNotCompute;
            System.Diagnostics.Trace.WriteLine(string.Format("VirtualWrapPanelWithTilesAndLines: compute item sizes {0} ({1})", doNotCompute ? "off" : "on", reason));
            if (!doNotCompute)
            {
                InvalidateMeasure();
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var measureSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
            bool compute = !doNotComputeSizeOfItems || tileSize.IsEmpty;
            double width = 0;
            double height = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(compute ? measureSize : tileSize);
                width = Math.Max(width, child.DesiredSize.Width);
                height = Math.Max(height, child.DesiredSize.Height);
            }
            if (compute && InternalChildren.Count > 0)
            {
                tileSize = new Size(width, height);
            }
            if (tileSize.IsEmpty || InternalChildren.Count == 0)
            {
                return new Size(0, 0);
            }

            int perRow = TilesPerRow(availableSize.Width);
            int rows = (InternalChildren.Count + perRow - 1) / perRow;
            double desiredWidth = double.IsInfinity(availableSize.Width) ? perRow * tileSize.Width : availableSize.Width;
            return new Size(desiredWidth, rows * tileSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (tileSize.IsEmpty || InternalChildren.Count == 0)
            {
                return finalSize;
            }

            int perRow = TilesPerRow(finalSize.Width);
            int count = InternalChildren.Count;
            for (int i = 0; i < count; i++)
            {
                int row = i / perRow;
                int column = i % perRow;
                int inThisRow = Math.Min(perRow, count - row * perRow);
                double rowWidth = inThisRow * tileSize.Width;
                double offset = 0;
                if (horizontalContentAlignment == HorizontalAlignment.Center)
                {
                    offset = Math.Max(0, (finalSize.Width - rowWidth) / 2);
                }
                else if (horizontalContentAlignment == HorizontalAlignment.Right)
                {
                    offset = Math.Max(0, finalSize.Width - rowWidth);
                }
                InternalChildren[i].Arrange(new Rect(new Point(offset + column * tileSize.Width, row * tileSize.Height), tileSize));
            }
            return finalSize;
        }

        /// <summary>
        /// Tiles per row for the width: as many as fit; for even rows the count is then lowered so
        /// that every row is filled equally.
        /// </summary>
        private int TilesPerRow(double width)
        {
            int count = InternalChildren.Count;
            int fit = double.IsInfinity(width) || tileSize.Width <= 0 ? count : Math.Max(1, (int)(width / tileSize.Width));
            fit = Math.Max(1, Math.Min(fit, count));
            if (wrapMode == WrapType.EVEN_TILES_IN_ROW_AND_SAME_ROWS_COUNT_COLUMNS)
            {
                int rows = (count + fit - 1) / fit;
                fit = (count + rows - 1) / rows;
            }
            return fit;
        }
    }
}
