/*
 * Loads a semicolon-delimited map data file into four lists of map items: artists, tracks, genres
 * and radio stations. Bracketed section headers choose which list and which line parser apply to
 * the data lines that follow. Genre, station and track item classes parse their own field layouts
 * and work out layout values from the data model's viewport, such as size, label opacity, text
 * angle, canvas position and visibility. Every provider is registered in a static list so that
 * UnloadData can reset all of them at once. The search history classes build menu text from
 * localized format strings and decide when two history entries count as the same.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using System.Text.RegularExpressions;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex
{
    /// <summary>
    /// Keeps one set of parsed item lists for the data model it was built with; LoadData chooses
    /// the path and then fills the lists.
    /// </summary>
    public class MusicUniverseDataProvider
    {
        /// <summary>
        /// Every constructed provider is added here. Both the add and the UnloadData pass lock on
        /// this list, so a reset never iterates while a constructor is adding.
        /// </summary>
        private static List<MusicUniverseDataProvider> Instances = new List<MusicUniverseDataProvider>();
        /// <summary>
        /// Parser for the current section, set by InitSection. It is still null before the first
        /// header, which is why data lines above any header must be skipped by the isSectionNeeded
        /// flag.
        /// </summary>
        private LoadFromText handleLoadFromText = null;
        /// <summary>
        /// Starts with empty lists and IsLoaded false, so consumers can read the lists before any
        /// load without checking for null.
        /// </summary>
        public MusicUniverseDataProvider(MusicUniverseDataModel dm)
        {
            DataModel = dm;
            
            ArtistList=new List<MusicUniverseBaseItem>();
            TrackList=new List<MusicUniverseBaseItem>();
            GenreList=new List<MusicUniverseBaseItem>();
            StationList = new List<MusicUniverseBaseItem>();

            IsLoaded = false;
            lock (Instances)
            {
                Instances.Add(this);
            }
        }

  
        public MusicUniverseDataModel DataModel { get; private set; }

        public List<MusicUniverseBaseItem> StationList { get; private set; }
        public List<MusicUniverseBaseItem> TrackList { get; private set; }
        public List<MusicUniverseBaseItem> ArtistList { get; private set; }
        public List<MusicUniverseBaseItem> GenreList { get; private set; }

        /// <summary>
        /// Set by LoadData; holds an empty string when FindFileToLoad found no file.
        /// </summary>
        public string DataFilePath { get; private set; }
        /// <summary>
        /// Set true at the end of every load attempt, including one cut short by a caught
        /// exception, so it means "attempted" rather than "complete".
        /// </summary>
        public bool IsLoaded { get; private set; }


       

       
        /// <summary>
        /// Only a '#' in the very first column marks a comment; the line is not trimmed first, so "
        /// # x" is treated as data.
        /// </summary>
        private static bool IsComment(string line)
        {
            return line.StartsWith("#");
        }

        // [2d_DATA_ARTIST]
        private static Regex SectionMatch = new Regex(@"^(\[2d_DATA_)+(?<section>(ARTIST|TRACK|STATION|GENRE))+(\])");
        /// <summary>
        /// Returns the section word from a header, e.g. "[2d_DATA_GENRE]" gives "GENRE", or null
        /// for any other line. The pattern is anchored only at the start, so text after the closing
        /// bracket is ignored.
        /// </summary>
        private static string GetSectionName(string line)
        {
            string s = null;
            var match=SectionMatch.Match(line);
            if (match.Success && match.Groups["section"].Success)
            {
                s = match.Groups["section"].Value;
            }
            return s;
        }

        /// <summary>
        /// Artist and track sections load only when the matching debug flags on the data model are
        /// set; genre, station and any other name always load. InitSection has already replaced the
        /// list, so a skipped section leaves an empty list.
        /// </summary>
        private bool IsSectionNeeded(string section)
        {
            switch (section)
            {
                case "ARTIST":
                    return DataModel.DebugDataModel.IsShowArtists;
                case "TRACK":
                    return DataModel.DebugDataModel.IsShowTracks;
                case "GENRE":
                    return true;
                case "STATION":
                    return true;
                default: return true;
            }
        }



        /// <summary>
        /// Subfolder under the common application data path that is searched first for the data
        /// file.
        /// </summary>
        private static string DATAFILE_FOLDER = "MusicMap";
        /// <summary>
        /// Looks for the file in &lt;common app data&gt;/MusicMap first and then in the application
        /// directory, and returns the first path that exists. If neither exists it returns an empty
        /// string, which becomes DataFilePath as it is.
        /// </summary>
        private string FindFileToLoad(string fileName)
        {

            string pathToUse = System.IO.Path.Combine(RSConfigWrapper.Instance.getCommonConfig().getCommonAppDataPath(), DATAFILE_FOLDER, fileName);
            if (!File.Exists(pathToUse))
            {
                pathToUse = Path.Combine(GenUtils.GetAppDir(), fileName);

            }
            if (File.Exists(pathToUse))
            {
                return pathToUse;
            }
            else return string.Empty;
        }

        /// <summary>
        /// Streams the file line by line instead of reading it all at once, and uses the same
        /// header and data rules as LoadFromFileWithProgress. itemid runs across all sections, so
        /// ids are unique within one load and the first id is 1. Opening, reading and parsing share
        /// a single catch, so any failure ends the whole load and keeps the items added so far.
        /// </summary>
        private void LoadFromFile()
        {

            Logger.Instance().WriteLog(LogLevels.LOG_INFO, "MusicUniverseDataProvider.LoadData from:" + DataFilePath);
            string line;
            string section = null;
            string sectionFound;
            int itemid = 0;
            // Read the file and display it line by line.
            bool isSectionNeeded=false;
            List<MusicUniverseBaseItem> currentSectionData=null;
            try
            {
                using (System.IO.StreamReader file = System.IO.File.OpenText(DataFilePath))
                {
                    long filesize = new System.IO.FileInfo(DataFilePath).Length;
                    while ((line = file.ReadLine()) != null)
                    {
                        if (IsComment(line))
                            continue;
                        // A header line switches the list and the parser and is then skipped, so
                        // the header itself is never passed to a parser.
                        if ((sectionFound=GetSectionName(line)) != null)
                        {
                            section = sectionFound;
                            currentSectionData = InitSection(section);
                            isSectionNeeded = IsSectionNeeded(section);
                            continue;
                        }
                        if (isSectionNeeded)
                        {
                            // A parser throws on a wrong field count or a bad number, and that
                            // exception ends the read loop through the outer catch.
                            currentSectionData.Add(handleLoadFromText(line, this.DataModel, ++itemid));
                        }
                    }
                }
            }catch(Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "MusicUniverseDataProvider.LoadFomSingleFile:" + ex.Message);
            }
            Logger.Instance().WriteLog(LogLevels.LOG_INFO, "MusicUniverseDataProvider.LoadData end");


            IsLoaded = true;


        }


        /// <summary>
        /// Reads the whole file into memory first so that the total line count is known for the
        /// percentage. ReadAllLines is outside the try, so an I/O error here is not caught by this
        /// method and reaches LoadData's caller.
        /// </summary>
        private void LoadFromFileWithProgress(MusicUniverseDataModel.DataFileLoadingProgress progressData)
        {
                // Read the file and display it line by line.
                string line;
                string section = null;
                string sectionFound;
                int itemid = 0;

                bool isSectionNeeded = false;
                List<MusicUniverseBaseItem> currentSectionData = null;
                string[] lines = File.ReadAllLines(DataFilePath);
                int totalLinesCount = lines.Length;
                

                int actualLine = 0;
                try
                {
                    foreach (var txtLine in lines)
                    {
                        line = txtLine;

                        if (IsComment(line))
                            continue;
                        actualLine++;
                        progressData.LoadingPercentage= (int)Math.Ceiling((((double)actualLine) / totalLinesCount) * 100);


                        // The else-if keeps header lines away from the parser; a header only
                        // resets the section state.
                        if ((sectionFound = GetSectionName(line)) != null)
                        {
                            section = sectionFound;
                            currentSectionData = InitSection(section);
                            isSectionNeeded = IsSectionNeeded(section);
                        }
                        else if (isSectionNeeded)
                        {
                            // Pre-increment makes the first item id 1. ids keep counting across
                            // sections and skipped sections do not consume any.
                            currentSectionData.Add(handleLoadFromText(line, this.DataModel, ++itemid));
                        }
                    }
                }catch(Exception ex)
                {
                    lines = null;
                    // A parse failure abandons the rest of the file. Lists filled before the bad
                    // line keep their items, and the current section's list holds the lines before
                    // it.
                    Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "MusicUniverseDataProvider.LoadFomSingleFile:" + ex.Message);
                }
                lines = null;
            
                // Set even after a failed parse, as in LoadFromFile.
                IsLoaded = true;
    
        }

        /// <summary>
        /// Replaces the section's list with a new one sized by a capacity hint and selects the
        /// matching parser. A second header for the same section therefore discards what the first
        /// one loaded. GetSectionName only yields the four handled names, so the null return is not
        /// reached from the loaders.
        /// </summary>
        private List<MusicUniverseBaseItem> InitSection(string section)
        {
            switch (section)
            {
                case "ARTIST":
                    handleLoadFromText = MusicUniverseArtistItemData.LoadFromText;
                    ArtistList = new List<MusicUniverseBaseItem>(10000);
                    return ArtistList;
                case "TRACK":
                    handleLoadFromText = MusicUniverseTrackItemData.LoadFromText;
                    TrackList = new List<MusicUniverseBaseItem>(100000);
                    return TrackList;
                case "GENRE":
                    handleLoadFromText = MusicUniverseGenreItemData.LoadFromText;
                    GenreList = new List<MusicUniverseBaseItem>(100);
                    return GenreList;
                case "STATION":
                    handleLoadFromText = MusicUniverseRadioStationItemData.LoadFromText;
                    StationList = new List<MusicUniverseBaseItem>();
                    return StationList;
            }
            return null;
        }



        /// <summary>
        /// A null or empty path reuses the previous DataFilePath when there is one and otherwise
        /// searches for the default file. "default" always searches again, and any other value is
        /// used unchanged. Loading then runs synchronously on the calling thread and reports
        /// through the progress object.
        /// </summary>
        public void LoadData(string filePath, MusicUniverseDataModel.DataFileLoadingProgress dataFileLoadingProgress)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                if (DataFilePath == null)
                    DataFilePath = FindFileToLoad("2d_data.txt");
            }
            else
                if (filePath == "default")
            {
                DataFilePath = FindFileToLoad("2d_data.txt");

            }else
            { 
                DataFilePath = filePath;
            }


            LoadFromFileWithProgress(dataFileLoadingProgress);

        }


        /// <summary>
        /// Assigns new lists rather than clearing the old ones, so code still holding a reference
        /// to an old list keeps seeing its items.
        /// </summary>
        private void ResetData()
        {
            this.ArtistList = new List<MusicUniverseBaseItem>();
            this.TrackList = new List<MusicUniverseBaseItem>();
            this.GenreList = new List<MusicUniverseBaseItem>();
            this.StationList = new List<MusicUniverseBaseItem>();
            this.IsLoaded = false;
        }
        /// <summary>
        /// Resets every provider ever constructed, whatever its data model.
        /// </summary>
        public static void UnloadData()
        {

            lock (Instances)
            {
                foreach (var dataprovider in Instances)
                {
                    dataprovider.ResetData();
                }
            }
        }

        /// <summary>
        /// Shared signature of the four static LoadFromText methods. They return derived item
        /// types, which the delegate accepts through return-type covariance.
        /// </summary>
        delegate MusicUniverseBaseItem LoadFromText(string line, MusicUniverseDataModel dataModelParent, int itemID);
    }

  

    /// <summary>
    /// A genre region on the map. Its level, which comes from its importance, controls whether the
    /// shape is shown at first and where its label is stacked.
    /// </summary>
    public class MusicUniverseGenreItemData : MusicUniverseBaseItem
    {
        private static double OPACITY_LABEL_HIGH = 0.9;
        private static double OPACITY_LABEL_LOW = 0.3;


        /// <summary>
        /// Importance above 0.66 gives SuperSuper, above 0.33 gives Super, and anything else gives
        /// Genre. For example, 0.5 is Super and exactly 0.66 is also Super, because the comparisons
        /// are strict.
        /// </summary>
        private static double MIN_IMPORTANCE_SUPERSUPERGENRE = 0.66;
        private static double MIN_IMPORTANCE_SUPERGENRE = 0.33;

        


        public enum GenreLevelEnum { SuperSuper,Super,Genre }

        public GenreLevelEnum GenreLevel { get; private set; }

        

        private double _opacityLabel;
        public double OpacityLabel
        {
            get { return _opacityLabel; }
            set { if (value != _opacityLabel) { _opacityLabel = value; Notify("OpacityLabel"); } }
        }


   
        private double _opacity;
        public double Opacity
        {
            get { return _opacity; }
            set { if (value != _opacity) { _opacity = value; Notify("Opacity"); } }
        }



        /// <summary>
        /// Fractions of the viewport: UpdateSize multiplies them by the viewport size, so 0.1 on an
        /// 800-wide viewport gives a Width of 80.
        /// </summary>
        public double InitalWidth;
        public double InitalHeight;

        /// <summary>
        /// weight is passed to the base as both weight arguments. Angle must be set before
        /// Calculate_RotateAngle, which reads it. The label size factor is width × 100, clamped by
        /// its setter: a width of 0.2 gives 20, 0.6 gives 48, and 0.005 gives 1. Only SuperSuper
        /// genres start with a visible shape (opacity 1) and a strong label; the rest start with
        /// opacity 0 and a faint label.
        /// </summary>
        public MusicUniverseGenreItemData(int itemID, string text, Point pos, string uid, double width, double height, double angle, double weight, int color_center, int color_edge, MusicUniverseDataModel parentDataModel)
            : base(itemID, text, pos, weight , weight, uid, color_center, color_edge, null,parentDataModel)
        {
            
            InitalWidth = width;
            InitalHeight = height;

            Angle = angle;


            Text_PercentSizeFactor = InitalWidth * 100d;

            if (Importance>MIN_IMPORTANCE_SUPERSUPERGENRE)
            {
                GenreLevel=GenreLevelEnum.SuperSuper;
            }else 
                if (Importance > MIN_IMPORTANCE_SUPERGENRE)
            {
                GenreLevel = GenreLevelEnum.Super;
            }
            else
                GenreLevel = GenreLevelEnum.Genre;

                if (GenreLevel==GenreLevelEnum.SuperSuper)
            {
                Opacity = 1.0;
                OpacityLabel = OPACITY_LABEL_HIGH;

            }
            else
            {
                Opacity = 0.0;
                OpacityLabel = OPACITY_LABEL_LOW;
            }

                Calculate_RotateAngle();
                UpdateSize(MusicUniverseDataModel.ReferenceWidth, MusicUniverseDataModel.ReferenceHeight);

        }


        /// <summary>
        /// Expects exactly nine fields: name;x;y;width;height;angle;importance;uid;color. Numbers
        /// use the invariant culture, so the decimal separator is '.', and the color is plain hex
        /// with no "0x" prefix. The same color is used for centre and edge. A name that contains
        /// ';' changes the field count and throws, which ends the whole load.
        /// </summary>
        public static MusicUniverseGenreItemData LoadFromText(string line, MusicUniverseDataModel dataModelParent, int itemID)
        {
            MusicUniverseGenreItemData r = null;

            var spliter = line.Split(new char[] { ';' });
            if (spliter.Count() == 9)
            {

                string text = spliter[0];
                double x = double.Parse(spliter[1], NumberFormatInfo.InvariantInfo);
                double y = double.Parse(spliter[2], NumberFormatInfo.InvariantInfo);

                double width = double.Parse(spliter[3], NumberFormatInfo.InvariantInfo);
                double height = double.Parse(spliter[4], NumberFormatInfo.InvariantInfo);

                double angle = double.Parse(spliter[5], NumberFormatInfo.InvariantInfo);
                double imp= double.Parse(spliter[6], NumberFormatInfo.InvariantInfo);



                string uid = spliter[7];

                int color_center_rgb = int.Parse(spliter[8], System.Globalization.NumberStyles.AllowHexSpecifier);
                r = new MusicUniverseGenreItemData(itemID, text, new Point(x, y), uid, width, height, angle, imp, color_center_rgb, color_center_rgb,dataModelParent);
            }
            else
            {
                throw new Exception("invalid genre format");
            }

            return r;
        }

        /// <summary>
        /// Converts the stored fractions to sizes for the given viewport and raises change
        /// notifications only when a value actually changes.
        /// </summary>
        public void UpdateSize(double viewportSize_x, double viewportSize_y)
        {
            
            Width = InitalWidth*viewportSize_x;
            Height = InitalHeight*viewportSize_y;
        }

        private double _width;
        public double Width
        {
            get { return _width; }
            set { if (value != _width) { _width = value; Notify("Width"); } }
        }





        private double _height;
        public double Height
        {
            get { return _height; }
            set { if (value != _height) { _height = value; Notify("Height"); } }
        }


        private double _angle;
        public double Angle
        {
            get { return _angle; }
            set { if (value != _angle) { _angle = value; Notify("Angle"); } }
        }


        private double _zoomFactor = 1.0;
        public double ZoomFactor
        {
            get { return _zoomFactor; }
            set { if (value != _zoomFactor) { _zoomFactor = value; Notify("ZoomFactor"); } }
        }


        /// <summary>
        /// Bounds for the label size factor; the setter clamps every assigned value into 1..48
        /// before notifying.
        /// </summary>
        private static double MIN_TEXT_SIZE = 1;
        private static double MAX_TEXT_SIZE = 48;
        private double _text_PercentSizeFactor =0.0;
        public double Text_PercentSizeFactor
        {
            get { return _text_PercentSizeFactor; }
            set
            {
                if (value != _text_PercentSizeFactor)
                {
                    _text_PercentSizeFactor = value;

                    if (_text_PercentSizeFactor < MIN_TEXT_SIZE)
                    {
                        _text_PercentSizeFactor = MIN_TEXT_SIZE;
                    }
                    if (_text_PercentSizeFactor > MAX_TEXT_SIZE)
                    {
                        _text_PercentSizeFactor = MAX_TEXT_SIZE;
                    }
                    Notify("Text_PercentSizeFactor");
                }
            }
        }


        public double TextRotateAngle { get; set; }

        /// <summary>
        /// Keeps the label readable by flipping it 180° when it would be upside down. For example,
        /// 120 becomes -60, -135 becomes 45, and 300 is left as 300. Exactly 90 or 270 are not
        /// flipped, because the range checks are strict.
        /// </summary>
        private void Calculate_RotateAngle()
        {
            if (Angle > 90 && Angle < 270)
            {
                TextRotateAngle = Angle - 180;
            }
            else if (Angle < -90 && Angle > -270)
            {
                TextRotateAngle = Angle + 180;
            }
            else
                TextRotateAngle = Angle;
        }

        public System.Windows.UIElement VisualElementForGenreName { get; set; }

        /// <summary>
        /// Centres the name label over the shape using the label's RenderSize, which is zero until
        /// WPF has laid the label out. Only SuperSuper labels change z-order: they drop to 0 once
        /// zoom exceeds 3 and otherwise sit on top. Labels of other levels keep the z-index they
        /// already have.
        /// </summary>
        public override void UpdateCanvasSizeAndPosition()
        {
            base.UpdateCanvasSizeAndPosition();

            if (VisualElementForGenreName != null)
            {
                double canvasLeft = CanvasLeft + VisualElementSize.Width / 2 - VisualElementForGenreName.RenderSize.Width / 2;
                double canvasTop = CanvasTop + VisualElementSize.Height / 2 - VisualElementForGenreName.RenderSize.Height / 2;
                Canvas.SetLeft(VisualElementForGenreName, canvasLeft);
                Canvas.SetTop(VisualElementForGenreName, canvasTop);

                if (GenreLevel == GenreLevelEnum.SuperSuper)
                {
                    if (DataModelParent.Zoom > 3)
                    {
                        Panel.SetZIndex(VisualElementForGenreName, 0);
                    }
                    else
                    {
                        Panel.SetZIndex(VisualElementForGenreName, int.MaxValue);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A radio station marker. It is always marked medium size and keeps its logo URL.
    /// </summary>
    public class MusicUniverseRadioStationItemData : MusicUniverseBaseItem
    {
        public MusicUniverseRadioStationItemData(int itemID, string text, double weight, Point pos, string stationUId,string logoUrl, int color_center, int color_edge, MusicUniverseDataModel parent)
            : base(itemID, text, pos, weight,weight, stationUId, color_center, color_edge, logoUrl,parent)
        {
            LogoUrl=logoUrl;
            IsMediumSize = true;
        }

 
        public bool IsMediumSize { get; set; }
        public string LogoUrl { get;private set; }

       

        /// <summary>
        /// Expects exactly seven fields: name;importance;x;y;uid;color;logoUrl. Importance comes
        /// before the coordinates here, unlike the genre layout. The color is hex, is required, and
        /// is used for both centre and edge.
        /// </summary>
        public static MusicUniverseRadioStationItemData LoadFromText(string line, MusicUniverseDataModel dataModelParent, int itemID)
        {

            MusicUniverseRadioStationItemData r = null;

            var spliter = line.Split(new char[] { ';' });
            if (spliter.Count() == 7)
            {
                string text = spliter[0];
                double imp = double.Parse(spliter[1], NumberFormatInfo.InvariantInfo);
                double x = double.Parse(spliter[2], NumberFormatInfo.InvariantInfo);
                double y = double.Parse(spliter[3], NumberFormatInfo.InvariantInfo);

                string uid = spliter[4];
                int color = int.Parse(spliter[5], System.Globalization.NumberStyles.AllowHexSpecifier);
                string url= spliter[6];
                r = new MusicUniverseRadioStationItemData(itemID, text, imp, new Point(x, y), uid, url, color, color, dataModelParent);
            }
            else
            {
                throw new Exception("invalid MusicUniverseRadioStationItemData format");
            }

            return r;
        }
    }




    /// <summary>
    /// A track marker. It is positioned by its child visual's size and hidden when it falls outside
    /// the visible area.
    /// </summary>
    public class MusicUniverseTrackItemData : MusicUniverseBaseItem
    {
        /// <summary>
        /// Pixel inset from each edge of the visible area used by SetVisualItemIsVisible.
        /// </summary>
        private static double MARGIN = 2;//in pixels
        /// <summary>
        /// The track name is passed to the base as the item text, and the artist is kept
        /// separately.
        /// </summary>
        public MusicUniverseTrackItemData(int itemID, string artistName, string trackName, double weight, Point pos, string trackUId, string albumCoverUrl, int color_center, int color_edge, MusicUniverseDataModel parent)
            : base(itemID,trackName, pos, weight, weight, trackUId, color_center, color_edge, albumCoverUrl,parent)
        {
            ArtistName = artistName;
            TrackUId = trackUId;
            Importance = weight;
        }

        public string ArtistName { get; private set; }
        public string TrackUId { get; private set; }
        public Size VisualChildSize { get; set; }
        /// <summary>
        /// Tracks use a plain rectangle as their smallest visual.
        /// </summary>
        public override UIElement CreateSmallesVisual()
        {
            return new System.Windows.Shapes.Rectangle();
        }


        /// <summary>
        /// Expects exactly eight fields: artist;track;importance;x;y;uid;color;coverUrl. Unlike the
        /// other parsers, an empty color field is allowed and gives color 0; a non-empty one must
        /// be hex.
        /// </summary>
        public static MusicUniverseTrackItemData LoadFromText(string line, MusicUniverseDataModel dataModelParent, int itemID)
        {
            MusicUniverseTrackItemData r = null;

            var spliter = line.Split(new char[] { ';' });
            if (spliter.Count() == 8)
            {
                string artist = spliter[0];
                string trackName = spliter[1];
                double imp = double.Parse(spliter[2], NumberFormatInfo.InvariantInfo);
                double x = double.Parse(spliter[3], NumberFormatInfo.InvariantInfo);
                double y = double.Parse(spliter[4], NumberFormatInfo.InvariantInfo);

                string uid = spliter[5];
                int color = 0;
                if (spliter[6].Length> 0)
                 color= int.Parse(spliter[6], System.Globalization.NumberStyles.AllowHexSpecifier);
                string albumCoverUrl = spliter[7];
                r = new MusicUniverseTrackItemData(itemID, artist, trackName, imp, new Point(x, y), uid, albumCoverUrl, color, color, dataModelParent);
            }
            else
            {
                throw new Exception("invalid MusicUniverseTrackItemData format");
            }

            return r;
        }



        
        /// <summary>
        /// After the base sizes are updated, the child becomes a square whose side is looked up in
        /// the base size table for the current ItemSize.
        /// </summary>
        protected override void UpdateElementSizes()
        {
            base.UpdateElementSizes();
            VisualChildSize = new Size(MusicUniverseBaseItem._sizes[ItemSize], MusicUniverseBaseItem._sizes[ItemSize]) ;
        }
        /// <summary>
        /// Does nothing until a visual exists. Position is a fraction of the viewport: X = 0.5 on
        /// an 800-wide viewport at Left 0 with width 40 gives CanvasLeft = 400 + 0 − 20 = 380.
        /// Horizontal centring uses the wider of the element and the child, but vertical centring
        /// uses only the child's height.
        /// </summary>
        public override void UpdateCanvasSizeAndPosition()
        {
            if (VisualElement == null)
                return;
            UpdateElementSizes();
            double width = Math.Max(VisualElementSize.Width, VisualChildSize.Width);
            double height = VisualChildSize.Height;


            

            CanvasLeft =
                Position.X * DataModelParent.ViewportRectangle.Width + DataModelParent.ViewportRectangle.Left- width / 2;
            CanvasTop =
                Position.Y * DataModelParent.ViewportRectangle.Height + DataModelParent.ViewportRectangle.Top - height / 2;

            Canvas.SetLeft(VisualElement, CanvasLeft);
            Canvas.SetTop(VisualElement, CanvasTop);

            SetVisualItemIsVisible();
        }

        /// <summary>
        /// Visible when at least one horizontal edge lies within [MARGIN, VisibleWidth − MARGIN]
        /// and at least one vertical edge lies within the matching height range. With VisibleWidth
        /// 800, a left edge at 790 passes because 790 ≤ 798. An item wider than the view on both
        /// sides has neither edge in range and is marked invisible.
        /// </summary>
        public override void SetVisualItemIsVisible()
        {
            double itemRight = CanvasLeft + VisualElementSize.Width;
            double itemBottom = CanvasTop + VisualElementSize.Height;

            if ((CanvasLeft >= MARGIN && CanvasLeft <= DataModelParent.VisibleWidth - MARGIN || itemRight >= MARGIN && itemRight <= DataModelParent.VisibleWidth - MARGIN) &&
                (CanvasTop >= MARGIN && CanvasTop <= DataModelParent.VisibleHeight - MARGIN || itemBottom >= MARGIN && itemBottom <= DataModelParent.VisibleHeight - MARGIN))
            {
                IsVisualItemVisible = true;
            }
            else
            {
                IsVisualItemVisible = false;
            }
        }
    }

    /// <summary>
    /// One entry in the search history menu: the selected proposal plus the tab it was chosen on.
    /// </summary>
    public class SearchHistoryItem:ManagedInterfaces.BindableObject
    {
        static protected Dictionary<SearchMusic.SearchTabType, String> tabNames;
        static protected String stringFormat_NotTopSongs;
        static protected String stringFormat_TopSongs;

        /// <summary>
        /// Reads the localized tab names and format strings once for this type; all subclasses use
        /// them.
        /// </summary>
        static SearchHistoryItem()
        {
            tabNames = new Dictionary<SearchMusic.SearchTabType, string>();
            tabNames[SearchMusic.SearchTabType.Search] = BelsaTra.Utils.GUIUtils.GetStringResource("SearchTabControl_Header_Search");
            tabNames[SearchMusic.SearchTabType.TopSongs] = BelsaTra.Utils.GUIUtils.GetStringResource("SimpleView_More_TopCharts");
            tabNames[SearchMusic.SearchTabType.TopArtists] = BelsaTra.Utils.GUIUtils.GetStringResource("SimpleView_More_TopArtists");
            tabNames[SearchMusic.SearchTabType.MusicZoom] = BelsaTra.Utils.GUIUtils.GetStringResource("SimpleView_More_MusicZoom");
            tabNames[SearchMusic.SearchTabType.News] = BelsaTra.Utils.GUIUtils.GetStringResource("SimpleView_More_News");

            stringFormat_NotTopSongs = BelsaTra.Utils.GUIUtils.GetStringResource("HistoryItem_MenuItem");
            stringFormat_TopSongs = BelsaTra.Utils.GUIUtils.GetStringResource("HistoryItem_TopSongs_MenuItem");
        }

        /// <summary>
        /// A null proposal is replaced by EmptyProposal, so MainProposalItem is never null
        /// afterwards. The weak subscription lets this item be collected while the proposal still
        /// exists, and every proposal change raises HistoryItemText again.
        /// </summary>
        public SearchHistoryItem(BelsaTra.ArtistBrowser.SearchProposalItem proposalItem, SearchMusic.SearchTabType tabType)
        {
            MainProposalItem = proposalItem ?? BelsaTra.ArtistBrowser.SearchProposalItem.EmptyProposal;
            TabType = tabType;
            System.Windows.WeakEventManager<BelsaTra.ArtistBrowser.SearchProposalItem, System.ComponentModel.PropertyChangedEventArgs>
                .AddHandler(MainProposalItem, "PropertyChanged", MainProposalItem_PropertyChanged);
        }

        private void MainProposalItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => Notify("HistoryItemText");

        /// <summary>
        /// Returns null for the empty proposal or for a tab with no name. Otherwise the display
        /// text and the tab name are the first and second format arguments.
        /// </summary>
        public virtual string HistoryItemText
        {
            get
            {
                if (tabNames.ContainsKey(TabType) && (MainProposalItem != BelsaTra.ArtistBrowser.SearchProposalItem.EmptyProposal))
                    return String.Format(stringFormat_NotTopSongs, MainProposalItem.SearchProposal_DisplayText, tabNames[TabType]);
                else
                    return null;
            }
        }

        public BelsaTra.ArtistBrowser.SearchProposalItem MainProposalItem { get; }

        public SearchMusic.SearchTabType TabType { get; }

        /// <summary>
        /// If other is null, other?.TabType is null and the comparison is false, so null is never
        /// the same item. Proposals are compared with object.Equals.
        /// </summary>
        public virtual bool isSameHistoryItem(SearchHistoryItem other) => (TabType == other?.TabType) && object.Equals(MainProposalItem, other?.MainProposalItem);
    }

    /// <summary>
    /// Top-artists history entry; it can also remember which artist was picked from the list.
    /// </summary>
    public class SearchHistoryItem_TopArtists: SearchHistoryItem
    {
        public BelsaTra.ArtistBrowser.ArtistProposal SelectedArtist { get; } = null;

        public SearchHistoryItem_TopArtists(BelsaTra.ArtistBrowser.SearchProposalItem mainItem,BelsaTra.ArtistBrowser.ArtistProposal artistProposal)
            : base(mainItem, SearchMusic.SearchTabType.TopArtists)
        {
            this.SelectedArtist = artistProposal;

            // When no artist is given and the main item is itself an artist proposal, the main
            // item doubles as the selected artist.
            if ((mainItem is BelsaTra.ArtistBrowser.ArtistProposal) && (artistProposal == null))
            {
                this.SelectedArtist = (mainItem as BelsaTra.ArtistBrowser.ArtistProposal);
            }
        }

        override public string HistoryItemText
        {
            get
            {
                // The "my music" proposal uses the own-artists label in place of the top-artists
                // tab name. A selected artist's name takes precedence over the main proposal's
                // text.
                String topArtistsString = (this.MainProposalItem is BelsaTra.ArtistBrowser.SpecialProposal_MyMusic) ?
                    BelsaTra.Utils.GUIUtils.GetStringResource("SimpleView_More_OwnArtists") : SearchHistoryItem.tabNames[SearchMusic.SearchTabType.TopArtists];
                String mainProposalString = this.SelectedArtist?.ArtistName ?? this.MainProposalItem.getDisplayText();
                return String.Format(stringFormat_NotTopSongs, mainProposalString, topArtistsString);
            }
        }

        /// <summary>
        /// The cast gives null for other item types. The base returns false for null, so &amp;&amp;
        /// stops before other.SelectedArtist is read.
        /// </summary>
        public override bool isSameHistoryItem(SearchHistoryItem _other)
        {
            SearchHistoryItem_TopArtists other = _other as SearchHistoryItem_TopArtists;
            return base.isSameHistoryItem(other) && object.Equals(this.SelectedArtist, other.SelectedArtist);
        }
    }

    public class SearchHistoryItem_MusicZoom : SearchHistoryItem
    {
        /// <summary>
        /// ArtistUid is filled only for artist or artist-track proposals and stays null for any
        /// other proposal.
        /// </summary>
        public SearchHistoryItem_MusicZoom(BelsaTra.ArtistBrowser.SearchProposalItem proposal) : base(proposal, SearchMusic.SearchTabType.MusicZoom)
        {
            if (proposal is BelsaTra.ArtistBrowser.ArtistProposal)
            {
                this.ArtistUid = (proposal as BelsaTra.ArtistBrowser.ArtistProposal)?.ArtistUid;
            }
            else if (proposal is BelsaTra.ArtistBrowser.ArtistTrackProposal)
            {
                this.ArtistUid = (proposal as BelsaTra.ArtistBrowser.ArtistTrackProposal)?.ArtistUid;
            }
        }

        public string ArtistUid { get; }
    }

    public class SearchHistoryItem_TopSongs : SearchHistoryItem
    {
        public string SelectedCompilationUid { get; private set; } = null;

        /// <summary>
        /// The compilation uid and the recentness option are stored as given.
        /// </summary>
        public SearchHistoryItem_TopSongs(BelsaTra.ArtistBrowser.SearchProposalItem mainItem, SearchMusic.RecentnessOptionMenuItem recentness, string selectedCompilationUid)
            : base(mainItem, SearchMusic.SearchTabType.TopSongs)
        {
            SelectedCompilationUid = selectedCompilationUid;
            RecentnessOption = recentness;
            String topCompilationName = mainItem?.getDisplayText();
        }

        /// <summary>
        /// With a recentness option the top-songs format takes three arguments (proposal,
        /// recentness, tab); without one, the generic two-argument format is used. The static
        /// constructor always names TopSongs, so in practice only the option decides which branch
        /// runs.
        /// </summary>
        override public string HistoryItemText
        {
            get
            {
                return (tabNames.ContainsKey(TabType) && RecentnessOption != null) ?
                                    String.Format(stringFormat_TopSongs, MainProposalItem?.getDisplayText(), RecentnessOption.DisplayText, tabNames[TabType]) :
                                    String.Format(stringFormat_NotTopSongs, MainProposalItem?.getDisplayText(), tabNames[TabType]);
            }
        }

        public SearchMusic.RecentnessOptionMenuItem RecentnessOption { get; private set; }

        /// <summary>
        /// Adds a recentness check with == to the base comparison. A null or other-typed argument
        /// returns false before other is dereferenced, and SelectedCompilationUid takes no part in
        /// the comparison.
        /// </summary>
        public override bool isSameHistoryItem(SearchHistoryItem _other)
        {
            SearchHistoryItem_TopSongs other = _other as SearchHistoryItem_TopSongs;
            return base.isSameHistoryItem(other) && (RecentnessOption == other.RecentnessOption);
        }
    }
}
