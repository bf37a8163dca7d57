/*
 * Bindable state of one device entry: name and type texts, an icon index, fill-state values,
 * enabled, hidden and missing flags, a copy mode, and counts of new tracks. The copy mode is a
 * private DeviceModeType that the view sees only through three derived booleans, and each mode
 * change announces all three. New tracks are counted separately for music and for the other
 * category. NewTracks holds their sum and is announced whenever either part changes.
 */
using IxroVex;
using ManagedInterfaces;
using BelsaTra.Utils;
using System;

namespace MOP
{
    public class MoDeviceViewModel : BindableObject
    {
        #region C'tor
        /// <summary>
        /// The first device starts in import and export mode; any other device starts unset until
        /// updateDeviceMode is called.
        /// </summary>
        public MoDeviceViewModel(Boolean isFirstDevice)
        {
            IsFirstDevice = isFirstDevice;
            DeviceMode = isFirstDevice ? DeviceModeType.ImportExport : DeviceModeType.NotSet;
        }
        #endregion C'tor

        #region Members

        protected DeviceModeType deviceMode = DeviceModeType.NotSet;

        public Boolean IsFirstDevice { get; private set; }

        /// <summary>
        /// isSet false gives NotSet whatever canCopyFromDevice says. isSet with copying allowed
        /// gives ImportExport, and isSet without it gives ExportOnlyDevice.
        /// </summary>
        public void updateDeviceMode(bool isSet, bool canCopyFromDevice)
        {
            DeviceMode = isSet ? (canCopyFromDevice ? DeviceModeType.ImportExport : DeviceModeType.ExportOnlyDevice) : DeviceModeType.NotSet;
        }

        private String text;

        private String typeDescription;

        private Int32 iconIndex = 0;

        private Boolean isFillStateControlVisible = false;

        private String fillStateControlTooltip;

        /// <summary>
        /// Fill-state values start as not enough space with 0 percent used and needed; they are
        /// stored as given, and the percentages are not clamped here.
        /// </summary>
        private Boolean hasEnoughSpace = false;

        private Int32 usedSpacePercent = 0;

        private Int32 neededSpacePercent = 0;

        /// <summary>
        /// Entries start enabled, not hidden and not missing.
        /// </summary>
        private Boolean isEnabled = true;

        private Boolean isHidden = false;

        private Boolean isMissing = false;

        private Int32 newMusicTracks = 0;

        private Int32 newMaeTracks = 0;

        #endregion Members

        #region Properties

        /// <summary>
        /// This property is private, so bindings use IsNotSet, IsExportOnly and IsImportExport
        /// instead. The setter notifies those three names rather than its own, and exactly one of
        /// them is true at a time.
        /// </summary>
        private DeviceModeType DeviceMode
        {
            get
            {
                return deviceMode;
            }
            set
            {
                SetAndNotify(ref deviceMode, value, "IsNotSet", "IsExportOnly", "IsImportExport");
            }
        }

        public Boolean IsNotSet
        {
            get => DeviceMode == DeviceModeType.NotSet;
        }

        public Boolean IsExportOnly
        {
            get => DeviceMode == DeviceModeType.ExportOnlyDevice;
        }

        public Boolean IsImportExport
        {
            get => DeviceMode == DeviceModeType.ImportExport;
        }

        public String Text
        {
            get
            {
                return text;
            }
            set
            {
                SetAndNotify(ref text, value, "Text");
            }
        }

        public String TypeDescription
        {
            get
            {
                return typeDescription;
            }
            set
            {
                SetAndNotify(ref typeDescription, value, "TypeDescription");
            }
        }

        public Int32 IconIndex
        {
            get
            {
                return iconIndex;
            }
            set
            {
                SetAndNotify(ref iconIndex, value, "IconIndex");
            }
        }

        public bool IsFillStateControlVisible
        {
            get
            {
                return isFillStateControlVisible;
            }
            set
            {
                SetAndNotify(ref isFillStateControlVisible, value, "IsFillStateControlVisible");
            }
        }

        public String FillStateControlTooltip
        {
            get
            {
                return fillStateControlTooltip;
            }
            set
            {
                SetAndNotify(ref fillStateControlTooltip, value, "FillStateControlTooltip");
            }
        }

        public Boolean HasEnoughSpace
        {
            get
            {
                return hasEnoughSpace;
            }
            set
            {
                SetAndNotify(ref hasEnoughSpace, value, "HasEnoughSpace");
            }
        }

        public Int32 UsedSpacePercent
        {
            get
            {
                return usedSpacePercent;
            }
            set
            {
                SetAndNotify(ref usedSpacePercent, value, "UsedSpacePercent");
            }
        }

        public Int32 NeededSpacePercent
        {
            get
            {
                return neededSpacePercent;
            }
            set
            {
                SetAndNotify(ref neededSpacePercent, value, "NeededSpacePercent");
            }
        }

        public Boolean IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                SetAndNotify(ref isEnabled, value, "IsEnabled");
            }
        }

        public Boolean IsHidden
        {
            get
            {
                return isHidden;
            }
            set
            {
                SetAndNotify(ref isHidden, value, "IsHidden");
            }
        }

        public Boolean IsMissing
        {
            get
            {
                return isMissing;
            }
            set
            {
                SetAndNotify(ref isMissing, value, "IsMissing");
            }
        }

        /// <summary>
        /// Clears both counters through their setters, so NewMusicTracks, NewMaeTracks and
        /// NewTracks are each announced.
        /// </summary>
        public void resetNewTracks()
        {
            resetNewTracks(true);
            resetNewTracks(false);
        }

        /// <summary>
        /// true selects the music counter, false the other one.
        /// </summary>
        public void resetNewTracks(Boolean isMusic)
        {
            if (isMusic)
                NewMusicTracks = 0;
            else
                NewMaeTracks = 0;
        }

        /// <summary>
        /// Adds to the chosen counter through its setter: with 3 music and 2 other tracks,
        /// incNewTracks(false, 4) makes NewMaeTracks 6 and NewTracks 9. A negative value lowers the
        /// count, with no floor at zero.
        /// </summary>
        public void incNewTracks(Boolean isMusic, Int32 newTracks)
        {
            if (isMusic)
                NewMusicTracks += newTracks;
            else
                NewMaeTracks += newTracks;
        }

        /// <summary>
        /// Computed on every read, with no field of its own; both counter setters announce it.
        /// </summary>
        public Int32 NewTracks
        {
            get
            {
                return NewMusicTracks + NewMaeTracks;
            }
        }

        public Int32 NewMusicTracks
        {
            get
            {
                return newMusicTracks;
            }
            set
            {
                SetAndNotify(ref newMusicTracks, value, "NewMusicTracks", "NewTracks");
            }
        }

        public Int32 NewMaeTracks
        {
            get
            {
                return newMaeTracks;
            }
            set
            {
                SetAndNotify(ref newMaeTracks, value, "NewMaeTracks", "NewTracks");
            }
        }

        #endregion Properties
    }
}
