/*
 * Models a zoomable music map: items placed at normalised 0..1 positions, a data model that holds
 * zoom and centre, and a helper that filters items by rectangle. Loading a data file fills the
 * provider, copies its counts into the debug model and initialises the section models. Moving the
 * view sets Zoom, then the centre, then notifies the genre section and the viewport. Each item
 * converts its normalised position into canvas pixels through its parent's ViewportRectangle, so
 * an item needs a parent and an attached visual before it can be positioned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelsaTra.ArtistBrowser;
using ManagedInterfaces;
using Wishlist;

namespace IxroVex
{
    /// <summary>
    /// One item of the music map. Position is normalised to 0..1 over the whole map.
    /// </summary>
    public class MusicUniverseBaseItem : BindableObject
    {
        /// <summary>
        /// Display size for each size step, from 64 for largest down to 6 for points; all items
        /// share this one table.
        /// </summary>
        protected static Dictionary<MusicUniverseItemSize, double> _sizes = new Dictionary<MusicUniverseItemSize, double>
        {
            { MusicUniverseItemSize.largest, 64 }, { MusicUniverseItemSize.large, 56 }, { MusicUniverseItemSize.medium7, 50 },
            { MusicUniverseItemSize.medium6, 46 }, { MusicUniverseItemSize.medium5, 42 }, { MusicUniverseItemSize.medium4, 38 },
            { MusicUniverseItemSize.medium3, 34 }, { MusicUniverseItemSize.medium2, 30 }, { MusicUniverseItemSize.medium1, 26 },
            { MusicUniverseItemSize.small, 22 }, { MusicUniverseItemSize.points, 6 },
        };
        /// <summary>
        /// Starts at small until a size is assigned; each change raises an ItemSize notification.
        /// </summary>
        private MusicUniverseItemSize itemSize = MusicUniverseItemSize.small;

        public MusicUniverseBaseItem()
        {
        }

        /// <summary>
        /// Importance and Visability are stored separately, although the artist subclass passes the
        /// same weight for both.
        /// </summary>
        public MusicUniverseBaseItem(int itemID, string text, Point pos, double importance, double visability, string uid, int color_center, int color_edge, string imageUrl, MusicUniverseDataModel parent)
        {
            Id = itemID;
            Text = text;
            Position = pos;
            Importance = importance;
            Visability = visability;
            UId = uid;
            ColorCenter = color_center;
            ImageUrl = imageUrl;
            DataModelParent = parent;
        }

        public int Id { get; private set; }
        public string Text { get; private set; }
        public string UId { get; private set; }
        public Point Position { get; private set; }
        public double Importance { get; set; }
        public double Visability { get; set; }
        public int ColorCenter { get; private set; }
        public string ImageUrl { get; private set; }
        public MusicUniverseDataModel DataModelParent { get; private set; }

        public MusicUniverseItemSize ItemSize
        {
            get { return itemSize; }
            set { SetAndNotify(ref itemSize, value, "ItemSize"); }
        }

        private object visualElement;
        public UIElement VisualElement { get { return (UIElement)visualElement; } set { visualElement = value; } }
        /// <summary>
        /// Copied from the element's RenderSize on every position update, so it stays zero until
        /// the element has been laid out.
        /// </summary>
        public Size VisualElementSize { get; set; }
        public double CanvasLeft { get; set; }
        public double CanvasTop { get; set; }
        public bool IsVisualItemVisible { get; set; }

        /// <summary>
        /// The base visual is a plain ellipse with no size or fill set; subclasses can override it.
        /// </summary>
        public virtual UIElement CreateSmallesVisual()
        {
            return new System.Windows.Shapes.Ellipse();
        }

        protected virtual void UpdateElementSizes()
        {
            VisualElementSize = VisualElement.RenderSize;
        }

        public virtual void UpdateCanvasSizeAndPosition()
        {
            // Items without a visual are skipped, so their canvas position and visibility keep
            // their previous values.
            if (VisualElement == null)
                return;
            UpdateElementSizes();
            // Maps the normalised position into the map's pixel rectangle and subtracts half the
            // element size, which centres the element on its point. For example, zoom 2, centre
            // 0.5 and visible width 1000 give a rectangle with left -500 and width 2000. An item
            // at x 0.25 with a 20-wide element then lands at 0.25*2000 - 500 - 10 = -10.
            CanvasLeft = Position.X * DataModelParent.ViewportRectangle.Width + DataModelParent.ViewportRectangle.Left - VisualElementSize.Width / 2;
            CanvasTop = Position.Y * DataModelParent.ViewportRectangle.Height + DataModelParent.ViewportRectangle.Top - VisualElementSize.Height / 2;
            Canvas.SetLeft(VisualElement, CanvasLeft);
            Canvas.SetTop(VisualElement, CanvasTop);
            SetVisualItemIsVisible();
        }

        public virtual void SetVisualItemIsVisible()
        {
            // The item counts as visible when its box overlaps 0..VisibleWidth and
            // 0..VisibleHeight at all; merely touching an edge counts.
            IsVisualItemVisible = CanvasLeft + VisualElementSize.Width >= 0 && CanvasLeft <= DataModelParent.VisibleWidth
                && CanvasTop + VisualElementSize.Height >= 0 && CanvasTop <= DataModelParent.VisibleHeight;
        }
    }

    /// <summary>
    /// An artist point on the map: its weight serves as both importance and visibility, and it can
    /// be marked as a wish.
    /// </summary>
    public class MusicUniverseArtistItemData : MusicUniverseBaseItem, IWishableItem
    {
        private bool isWished;
        private ArtistWish artistWish;

        public MusicUniverseArtistItemData(int itemID, string artistName, double weight, Point pos, string artistUId, string coverUrl, int color_center, int color_edge, MusicUniverseDataModel parent)
            : base(itemID, artistName, pos, weight, weight, artistUId, color_center, color_edge, coverUrl, parent)
        {
        }

        /// <summary>
        /// Expected fields: artist;importance;x;y;uid;hexcolor;coverUrl, as the station format.
        /// </summary>
        public static MusicUniverseArtistItemData LoadFromText(string line, MusicUniverseDataModel dataModelParent, int itemID)
        {
            var spliter = line.Split(';');
            // Exactly seven fields are required, so a semicolon inside the artist name changes the
            // count and throws.
            if (spliter.Length != 7)
                throw new Exception("invalid MusicUniverseArtistItemData format");
            // The colour is bare hex, so FF8000 parses to 0xFF8000; an empty field gives 0. The
            // same value is passed as both centre and edge colour.
            int color = spliter[5].Length > 0 ? int.Parse(spliter[5], NumberStyles.AllowHexSpecifier) : 0;
            // The invariant culture makes '.' the decimal point regardless of the user's locale; a
            // malformed number throws.
            return new MusicUniverseArtistItemData(itemID, spliter[0], double.Parse(spliter[1], NumberFormatInfo.InvariantInfo),
                new Point(double.Parse(spliter[2], NumberFormatInfo.InvariantInfo), double.Parse(spliter[3], NumberFormatInfo.InvariantInfo)),
                spliter[4], spliter[6], color, color, dataModelParent);
        }

        public bool IsWished
        {
            get { return isWished; }
            set { SetAndNotify(ref isWished, value, "IsWished"); }
        }

        bool IWishableItem.isWished() { return IsWished; }
        void IWishableItem.setWished(bool wished) { IsWished = wished; }
        /// <summary>
        /// The wish is created on first request and reused afterwards.
        /// </summary>
        BaseWish IWishableItem.getWishItem() { return artistWish ?? (artistWish = new ArtistWish(UId, Text)); }
    }

    /// <summary>
    /// Finds the items whose position lies within a rectangle of the map.
    /// </summary>
    public class MusicUniverseLimitsDataHelper
    {
        private List<MusicUniverseBaseItem> items = new List<MusicUniverseBaseItem>();

        public MusicUniverseLimitsDataHelper(MusicUniverseDataModel dataModel)
        {
            DataModel = dataModel;
        }

        public MusicUniverseDataModel DataModel { get; private set; }

        public void LoadData(List<MusicUniverseBaseItem> source)
        {
            // Copies the source list, so later changes to the caller's list do not affect queries.
            items = new List<MusicUniverseBaseItem>(source);
        }

        public List<MusicUniverseBaseItem> GetItemsBetweenLimits(double minX, double maxX, double minY, double maxY)
        {
            return GetItemsBetweenLimitsFromList(items, minX, maxX, minY, maxY);
        }

        public List<MusicUniverseBaseItem> GetItemsBetweenLimitsFromList(List<MusicUniverseBaseItem> source, double minX, double maxX, double minY, double maxY)
        {
            // Bounds are inclusive on all four sides, and the result is a new list in source
            // order.
            return source.Where(i => i.Position.X >= minX && i.Position.X <= maxX && i.Position.Y >= minY && i.Position.Y <= maxY).ToList();
        }
    }

    /// <summary>
    /// The music map: the loaded data, the current zoom and centre, and the section models.
    /// At zoom 1 the whole map (0..1 on both axes) fills the visible area.
    /// </summary>
    public class MusicUniverseDataModel : BindableObject
    {
        /// <summary>
        /// These are static and mutable; the constructor copies them into VisibleWidth and
        /// VisibleHeight, so a change affects only models built afterwards.
        /// </summary>
        public static double ReferenceWidth = 1000;
        public static double ReferenceHeight = 1000;
        private double zoom = 1.0;
        private IMusicUniverseViewPort viewPort;

        public class DataFileLoadingProgress : BindableObject
        {
            private int loadingPercentage;
            public int LoadingPercentage
            {
                get { return loadingPercentage; }
                set { SetAndNotify(ref loadingPercentage, value, "LoadingPercentage"); }
            }
        }

        public MusicUniverseDataModel()
        {
            // Each section model receives this instance at construction; Init runs on them only
            // from LoadDataFile.
            DebugDataModel = new MUDebugDataModel(this);
            ArtistsSectionDataModel = new MUSectionDataModel(this);
            TracksSectionDataModel = new MUSectionDataModel(this);
            GenresSectionDataModel = new MUGenreSectionDataModel(this);
            SearchDataModel = new MUSearchDataModel(this);
            DataProvider = new MusicUniverseDataProvider(this);
            LoadingProgress = new DataFileLoadingProgress();
            VisibleWidth = ReferenceWidth;
            VisibleHeight = ReferenceHeight;
            CenterX = CenterY = 0.5;
        }

        public MUDebugDataModel DebugDataModel { get; private set; }
        public MUSectionDataModel ArtistsSectionDataModel { get; private set; }
        public MUSectionDataModel TracksSectionDataModel { get; private set; }
        public MUGenreSectionDataModel GenresSectionDataModel { get; private set; }
        public MUSearchDataModel SearchDataModel { get; private set; }
        public MusicUniverseDataProvider DataProvider { get; private set; }
        public DataFileLoadingProgress LoadingProgress { get; private set; }
        public MusicUniverseBaseItem SelectedItem { get; set; }

        /// <summary>
        /// -10..10: blends the mid supporting points with the Less (negative) or More (positive) ones.
        /// </summary>
        public double VisibilityFactor { get; set; }

        public IMusicUniverseViewPort ViewPort
        {
            get { return viewPort; }
            // The same viewport is also handed to the debug model.
            set { viewPort = value; DebugDataModel.ViewPort = value; }
        }

        public double Zoom
        {
            get { return zoom; }
            set
            {
                // The genre section is notified only when SetAndNotify returns true.
                if (SetAndNotify(ref zoom, value, "Zoom"))
                    GenresSectionDataModel.ZoomChanged();
            }
        }

        /// <summary>
        /// The centre is in normalised map coordinates, and only MoveToCenter changes it.
        /// </summary>
        public double CenterX { get; private set; }
        public double CenterY { get; private set; }
        public double VisibleWidth { get; set; }
        public double VisibleHeight { get; set; }

        /// <summary>
        /// These are the edges of the visible window in map coordinates. At zoom 1 and centre 0.5
        /// they are 0 and 1; at zoom 4 and centre 0.5 they are 0.375 and 0.625.
        /// </summary>
        public double MinXoffset { get { return CenterX - 0.5 / Zoom; } }
        public double MaxXoffset { get { return CenterX + 0.5 / Zoom; } }
        public double MinYoffset { get { return CenterY - 0.5 / Zoom; } }
        public double MaxYoffset { get { return CenterY + 0.5 / Zoom; } }

        /// <summary>
        /// Where the whole map lies on the canvas, in pixels.
        /// </summary>
        public Rect ViewportRectangle
        {
            // The left and top are the window's minimum edges, negated and scaled to pixels. The
            // size is the visible area times zoom, so zoom 1 at centre 0.5 gives (0, 0,
            // VisibleWidth, VisibleHeight).
            get { return new Rect(-MinXoffset * Zoom * VisibleWidth, -MinYoffset * Zoom * VisibleHeight, VisibleWidth * Zoom, VisibleHeight * Zoom); }
        }

        public void LoadDataFile(string filePath, bool resetView)
        {
            // LoadData must finish before the counts and section inits below read the provider's
            // lists. The view is reset only on request, so a reload can keep the current zoom and
            // centre.
            DataProvider.LoadData(filePath, LoadingProgress);
            DebugDataModel.DataFilePath = DataProvider.DataFilePath;
            DebugDataModel.ArtistCnt = DataProvider.ArtistList.Count;
            DebugDataModel.TrackCnt = DataProvider.TrackList.Count;
            DebugDataModel.GenreCnt = DataProvider.GenreList.Count;
            DebugDataModel.StationCnt = DataProvider.StationList.Count;
            ArtistsSectionDataModel.Init(DataProvider.ArtistList);
            TracksSectionDataModel.Init(DataProvider.TrackList);
            GenresSectionDataModel.Init(DataProvider.GenreList);
            if (resetView)
                Reset();
        }

        public void Reset()
        {
            SelectedItem = null;
            // Clears the selection and shows the whole map at zoom 1.
            MoveToCenter(0.5, 0.5, 1.0);
        }

        public void MoveItemToCenter(MusicUniverseBaseItem item, double zoomValue)
        {
            SelectedItem = item;
            MoveToCenter(item.Position.X, item.Position.Y, zoomValue);
        }

        private void MoveToCenter(double x, double y, double zoomValue)
        {
            // Zoom is set first, so the genre section's ZoomChanged runs before the centre moves.
            // The viewport is told last, once both are in place, and only if one is attached.
            Zoom = zoomValue;
            CenterX = x;
            CenterY = y;
            GenresSectionDataModel.ViewportPositionChanged();
            ViewPort?.ViewChanged();
        }

        public void selectItemOnMap(SearchProposalItem item)
        {
            // Hands the proposal to the search model; this class does not change the view itself.
            SearchDataModel.zoomAndMoveItemToCenter(item);
        }

        /// <summary>
        /// The zoom at which the item's visibility reaches the threshold at thresholdIndex, interpolated
        /// in 1/zoom between the supporting points (sorted by descending zoom); 1 when it is reached at once.
        /// </summary>
        public double CalculateZoomValue(List<MUAlgorithmSuportingPoints> points, MusicUniverseBaseItem item, int thresholdIndex)
        {
            // Walks from the lowest-zoom point toward higher zooms and stops at the first point
            // whose threshold the item's visibility meets.
            for (int i = points.Count - 1; i >= 0; i--)
            {
                double threshold = points[i].ImportanceList[thresholdIndex].Value;
                if (item.Visability >= threshold)
                {
                    if (i == points.Count - 1)
                        return 1.0;
                    MUAlgorithmSuportingPoints low = points[i + 1];
                    double lowThreshold = low.ImportanceList[thresholdIndex].Value;
                    double t = (lowThreshold - item.Visability) / (lowThreshold - threshold);
                    // Interpolates linearly in 1/zoom. Take points zoom 4 with threshold 0.2 and
                    // zoom 1 with threshold 0.6, and visibility 0.4: t = (0.6-0.4)/(0.6-0.2) =
                    // 0.5, and the result is 1/(1 + 0.5*(0.25-1)) = 1.6.
                    return 1 / (1 / low.ZoomLevel + t * (1 / points[i].ZoomLevel - 1 / low.ZoomLevel));
                }
            }
            // When no threshold is reached, the highest zoom is returned; an empty list gives 1.
            return points.Count > 0 ? points[0].ZoomLevel : 1.0;
        }
    }
}
