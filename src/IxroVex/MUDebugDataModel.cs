/*
 * Bindable debug view model that exposes counters, display toggles, render parameters and a log to
 * the UI; every setter except IsAcceleratedZooming raises Notify only when the value changes.
 * Three commands clear the log, reset the shared MusicUniverseDataModel, or load a file chosen in
 * a dialog. Several toggles reload the current data with LoadDataFile(null, false) and then call
 * ViewPort.ViewLoaded. Stations only trigger ViewPort.FilterChanged. ViewPort is a public field
 * that the owner assigns after construction.
 */
using System.Web;
using System.Windows.Input;

using Microsoft.Win32;

using System.Windows.Threading;
using ManagedInterfaces;

namespace IxroVex
{
    public class MUDebugDataModel : BindableObject
    {
        private int _artistCnt;
        private int _trackCnt;
        private int _stationCnt;
        private int _genreCnt;

        private ICommand _cmdReset;
        private ICommand _cmdOpenDataFile;
        private ICommand _cmdClearLog;


        private string _dataFilePath;
        private int _visiblElements;

        private MusicUniverseDataModel _muDataModel = null;
        /// <summary>
        /// Toggle setters skip their reload while this is null. OpenFileDataAction calls it without
        /// a check, so it must be assigned before that command runs.
        /// </summary>
        public IMusicUniverseViewPort ViewPort = null;

        /// <summary>
        /// Initial display state: debug on, artists shown, tracks and stations hidden, genres split
        /// into background and text.
        /// </summary>
        private bool _isDebugActive = true;
        private bool _isShowTracks = false;
        private bool _isShowStations = false;
        private bool _isShowArtists = true;
        private bool _filterArtist = false;
        private bool _useDropShadow = false;

        private string _logText = string.Empty;
        private bool _isLogActive = false;

        private bool _isAcceleratedZooming = false;

        private bool _isSplitGenreToBackgroundAndText = true;

 
 
        public MUDebugDataModel(MusicUniverseDataModel muDataModel)
        {
            _muDataModel = muDataModel;
            // Lum, SatLabel and SatPoints are plain auto-properties, so later changes raise no
            // Notify and bound views will not refresh on their own.
            this.Lum = 0.60;
            this.SatLabel = 0.85;
            this.SatPoints = 0.35;
        }

        public double Lum { get; set; }
        public double SatPoints { get; set; }
        public double SatLabel { get; set; }
        

        


        /// <summary>
        /// Counter setters compare first, so setting the same count again raises no change event.
        /// </summary>
        public int ArtistCnt
        {
            get { return _artistCnt; }
            set
            {
                if(value != _artistCnt)
                {
                    _artistCnt = value;
                    Notify("ArtistCnt");
                }
            }
        }
        public int TrackCnt
        {
            get { return _trackCnt; }
            set
            {
                if (value != _trackCnt)
                {
                    _trackCnt = value;
                    Notify("TrackCnt");
                }
            }
        }
        public int StationCnt
        {
            get { return _stationCnt; }
            set
            {
                if (value != _stationCnt)
                {
                    _stationCnt = value;
                    Notify("StationCnt");
                }
            }
        }
        public int GenreCnt
        {
            get { return _genreCnt; }
            set
            {
                if (value != _genreCnt)
                {
                    _genreCnt = value;
                    Notify("GenreCnt");
                }
            }
        }

        public ICommand CmdReset
        {
            get
            {
                // Each command is created on first access and cached, and it is always enabled
                // because CommandHandler's CanExecute is fixed to true.
                return _cmdReset ?? (_cmdReset = new CommandHandler(() => ResetAction(), true));
            }
        }

        public ICommand CmdOpenDataFile
        { 
            get
            {
                return _cmdOpenDataFile ?? (_cmdOpenDataFile = new CommandHandler(() => OpenFileDataAction(), true));
            }
        }

        public ICommand CmdClearLog
        {
            get
            {
                return _cmdClearLog ?? (_cmdClearLog = new CommandHandler(() => ClearLogAction(), true));
            }
        }

        

        public void ClearLogAction()
        {
            LogText = string.Empty;
        }

        public void ResetAction()
        {
            _muDataModel.Reset();
        }

        public void OpenFileDataAction()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // ShowDialog returns bool?, so only an explicit true continues; cancelling returns
            // false and does nothing.
            if (openFileDialog.ShowDialog() == true)
            {
                // The data is loaded before ViewLoaded so the view refreshes against the new
                // content.
                _muDataModel.LoadDataFile(openFileDialog.FileName, true);
                ViewPort.ViewLoaded();
            }

        }

        public string DataFilePath
        { 
            get { return _dataFilePath; }
            set
            {
                if(value != _dataFilePath)
                {
                    _dataFilePath = value;
                    Notify("DataFilePath");
                }
            }
        }
        public bool IsDebugActive
        {
            get
            { return _isDebugActive; }
            set
            {
                if (value != _isDebugActive)
                {
                    _isDebugActive = value;
                    Notify("IsDebugActive");
                }
            }
        }
        public int VisiblElements
        {
            get { return _visiblElements; }
            set
            {
                if(value != _visiblElements)
                {
                    _visiblElements = value;
                    Notify("VisiblElements");
                }
            }
        }

        public bool IsShowTracks
        {
            get { return _isShowTracks; }
            set
            {
                if (value != _isShowTracks)
                {
                    _isShowTracks = value;
                    Notify("IsShowTracks");
                    // Notify runs first, then the data reload and view refresh; the reload is
                    // skipped while no viewport is attached.
                    if (ViewPort != null)
                    {
                        _muDataModel.LoadDataFile(null, false);
                        ViewPort.ViewLoaded();
                    }
                }
            }

        }
        public bool IsShowStations
        {
            get { return _isShowStations; }
            set
            {
                if (value != _isShowStations)
                {
                    _isShowStations = value;
                    Notify("IsShowStations");
                    // Unlike the other toggles, stations only re-filter the view and do not reload
                    // the data.
                    if (ViewPort != null)
                    {
                        ViewPort.FilterChanged();
                    }
                }
            }
        }
        public bool IsShowArtists
        {
            get { return _isShowArtists; }
            set
            {
                if(value != _isShowArtists)
                {
                    _isShowArtists = value;
                    Notify("IsShowArtists");
                    if (ViewPort != null)
                    {
                        _muDataModel.LoadDataFile(null, false);
                        ViewPort.ViewLoaded();
                    }
                }
            }

        }
        public bool FilterArtist
        {
            get { return _filterArtist; }
            set
            {
                if (value != _filterArtist)
                {
                    _filterArtist = value;
                    Notify("FilterArtist");
                }
            }
        }
        public bool UseDropShadow
        {
            get { return _useDropShadow; }
            set
            {
                if (value != _useDropShadow)
                {
                    _useDropShadow = value;
                    Notify("UseDropShadow");
                }
            }
        }

        public string LogText
        {
            get { return _logText; }
            set
            {
                if(value != _logText)
                {
                    _logText = value;
                    Notify("LogText");
                }
            }
        }

        public bool IsLogActive
        {
            get { return _isLogActive; }
            set
            {
                if(value != _isLogActive)
                {
                    _isLogActive = value;
                    Notify("IsLogActive");
                }
            }
        }

        /// <summary>
        /// Lines are dropped while logging is off. Each accepted line is appended with CRLF and
        /// reassigns LogText, which raises one Notify per line. The text keeps growing until
        /// ClearLogAction empties it.
        /// </summary>
        public void UpdateLog(string line)
        {
            if(IsLogActive)
            {
                LogText = LogText + line + "\r\n";
            }
        }

        public bool IsAcceleratedZooming
        {
            get { return _isAcceleratedZooming; }
            // No equality check here, so every assignment raises Notify, even with an unchanged
            // value.
            set
            {
                _isAcceleratedZooming = value;
                Notify("IsAcceleratedZooming");
            }
        }

        public bool IsSplitGenreToBackgroundAndText
        {
            get { return _isSplitGenreToBackgroundAndText; }
            set
            {
                // Changing the genre split reloads the data and refreshes the view, as the track
                // and artist toggles do.
                if (value != _isSplitGenreToBackgroundAndText)
                {
                    _isSplitGenreToBackgroundAndText = value;
                    Notify("IsSplitGenreToBackgroundAndText");
                    if (ViewPort != null)
                    {
                        _muDataModel.LoadDataFile(null, false);
                        ViewPort.ViewLoaded();
                    }
                }
            }

        }
    }
}
