/*
 * Holds the bindable state behind the encoding-profile choices: an abstract data model whose
 * subclasses perform profile selection, creation, editing and deletion, and a flags object that
 * decides which profile controls are enabled for the current tab. The model's static Instance
 * starts null, so readers get null until a concrete subclass assigns it. Selection flows from the
 * SelectedMetaProfile setter into the abstract selectMetaProfile, which is responsible for
 * updating the protected selectedMetaProfile field. updateEncodingProfilesFlags reads the main
 * window's current tab and maps each tab onto setUseEncodingProfilesFlags, which derives four
 * notifying enable flags from a view mode and a preferred media.
 */
using System;
using System.Collections.Generic;
using ManagedInterfaces;
using ManagedRecordings;
using Demo_Mode;
using ManagedConfig;
using Utils;
using Dialog_API;

namespace IxroVex
{
    /// <summary>
    /// Concrete subclasses supply every profile operation; the virtual get-only Selected* and
    /// ConversionSettings properties return their type's default value unless a subclass overrides
    /// them.
    /// </summary>
    public abstract class EncodingProfilesDataModel : BindableObject
    {
        /// <summary>
        /// Settable and initially null; whichever subclass instance is assigned here is the one
        /// callers reach, and a later assignment replaces it.
        /// </summary>
        public static EncodingProfilesDataModel Instance { get; set; } = null;

        /// <summary>
        /// Protected, so only a subclass can construct a model.
        /// </summary>
        protected EncodingProfilesDataModel()
        {}

        #region Methods
        public abstract void saveCurrentTempMetaProfile(bool deleteTempProfileAnyway);
        public abstract void promptUserToSaveCurrentTempMetaProfileIfNeeded();

        public abstract void renameUserDefinedMetaProfile(EncodingProfiles.IMetaProfile profile);
        public abstract void deleteUserDefinedMetaProfile(EncodingProfiles.IMetaProfile profile);

        /// <summary>
        /// Protected so outside code selects through the SelectedMetaProfile setter; since that
        /// setter stores nothing itself, an implementation must assign selectedMetaProfile (and
        /// notify) or the getter keeps returning the old value.
        /// </summary>
        protected abstract void selectMetaProfile(EncodingProfiles.IMetaProfile profile);
        public abstract void selectProfile(bool audio, EncodingProfiles.IProfile profile);

        public abstract void createNewCustomProfile(bool audio, string sourceProfile);
        public abstract void editProfile(bool audio, string profileName);
        public abstract void deleteProfile(bool audio, string profileName);
        #endregion


        #region Properties
        /// <summary>
        /// Has no backing field: it reads and writes PostProcessingConfig.Instance.Convert directly
        /// and notifies only when the value differs, so assigning the current value raises nothing,
        /// and a change made to the config elsewhere is not announced.
        /// </summary>
        public bool EnableConvert 
        {
            get { return PostProcessingConfig.Instance.Convert; }
            set { if (PostProcessingConfig.Instance.Convert != value)
                {
                    PostProcessingConfig.Instance.Convert = value;
                    Notify("EnableConvert");
                }            
            }
        }

        public bool Capture_VideoAsAudio
        {
            get;
            set;
        }

        public bool IsTempMetaProfileSelected 
        { 
            get { return isTempMetaProfileSelected; }
            set { SetAndNotify(ref isTempMetaProfileSelected, value); }
        }
        private bool isTempMetaProfileSelected = false;


        /// <summary>
        /// Get-only, so the list object is never replaced; subclasses must add and clear entries in
        /// place, and bindings keep the same reference.
        /// </summary>
        public IList<EncodingProfiles.IMetaProfile> MetaProfilesList { get; } = new List<EncodingProfiles.IMetaProfile>();
        public EncodingProfiles.IMetaProfile SelectedMetaProfile 
        {
            get { return selectedMetaProfile; }
            set { selectMetaProfile(value); }
        }
        /// <summary>
        /// Protected so subclass implementations of selectMetaProfile can write it; null until a
        /// selection is made.
        /// </summary>
        protected EncodingProfiles.IMetaProfile selectedMetaProfile = null;

        protected IList<EncodingProfiles.IGroup> audioProfilesGroupsList = new List<EncodingProfiles.IGroup>();
        protected IList<EncodingProfiles.IGroup> videoProfilesGroupsList = new List<EncodingProfiles.IGroup>();

        /// <summary>
        /// true returns the audio group list, false the video one; the caller gets the live list,
        /// not a copy.
        /// </summary>
        public IList<EncodingProfiles.IGroup> getProfilesGroups(bool audio) => audio ? audioProfilesGroupsList : videoProfilesGroupsList;

        public IList<EncodingProfiles.ICategory> DeviceSpecificVideoProfileList { get; } = new List<EncodingProfiles.ICategory>();

        public virtual string SelectedAudioProfile { get; }
        public virtual string SelectedVideoProfile { get; }

        public virtual EncodingProfiles.ConversionSettings ConversionSettings { get; }
        #endregion
    }

    /// <summary>
    /// Flags bound by the profile views; they are recomputed only when updateEncodingProfilesFlags
    /// is called.
    /// </summary>
    public class EncodingProfilesViewDependantFlags : BindableObject
    {
        #region Singleton Pattern
        /// <summary>
        /// The constructor is public, so separate instances can exist beside the shared Instance
        /// created when the type is initialised.
        /// </summary>
        public EncodingProfilesViewDependantFlags() { }
        public static EncodingProfilesViewDependantFlags Instance { get; } = new EncodingProfilesViewDependantFlags();

        #endregion

        #region Private Helper
        /// <summary>
        /// None disables the profile controls; Original and Created both enable them, and only
        /// Created also shows the keep-original profiles.
        /// </summary>
        private enum EncodingProfileViewWith { None, Original, Created };
        private enum EncodingProfilesPreferredMedia { Audio, Video, Both };

        #endregion Private Helper

        #region Member Variables
        /// <summary>
        /// These initial values stand until the first call to updateEncodingProfilesFlags.
        /// </summary>
        private bool isFormatLabelEnabled = true;
        private bool showProfilesForKeepOriginal = true;
        private bool isAudioProfileEnabled = true;
        private bool isVideoProfileEnabled = true;
        private bool showSpecialLabelInChangeProfilesDialog = false;
        private EncodingProfileViewWith epViewWith = EncodingProfileViewWith.None;
        private EncodingProfilesPreferredMedia epPreferredMedia = EncodingProfilesPreferredMedia.Both;

        #endregion Member Variables
        #region Properties

        public bool IsFormatLabelEnabled
        {
            get { return isFormatLabelEnabled; }
            // Private setters: only setUseEncodingProfilesFlags changes these four flags, always
            // through SetAndNotify.
            private set { SetAndNotify(ref isFormatLabelEnabled, value); }
        }

        public bool ShowProfilesForKeepOriginal
        {
            get { return showProfilesForKeepOriginal; }
            private set { SetAndNotify(ref showProfilesForKeepOriginal, value); }
        }

        public bool IsAudioProfileEnabled
        {
            get { return isAudioProfileEnabled; }
            private set { SetAndNotify(ref isAudioProfileEnabled, value); }
        }


        public bool IsVideoProfileEnabled
        {
            get { return isVideoProfileEnabled; }
            private set { SetAndNotify(ref isVideoProfileEnabled, value); }
        }

        public bool ShowSpecialLabelInChangeProfilesDialog
        {
            get { return showSpecialLabelInChangeProfilesDialog; }
            // Unlike the four flags above, this setter is public; updateEncodingProfilesFlags sets
            // it on every call.
            set { SetAndNotify(ref showSpecialLabelInChangeProfilesDialog, value); }

        }
        #endregion
        #region Methods

        /// <summary>
        /// Runs two independent switches over the same tab value: the first decides only the
        /// special dialog label, the second picks the view mode and preferred media.
        /// </summary>
        public void updateEncodingProfilesFlags()
        {
            // The radio-capture, wish-list, TV-capture, TV settings, new-TV-recording and TV setup
            // tabs show the special label; every other tab hides it.
            switch(MainWndStatus.Instance.CurrentTabSelection)
            {
                case TormeraTabViews.CAPTURERADIO_VIEW:
                case TormeraTabViews.WISH_LIST_VIEW:
                case TormeraTabViews.CAPTURETV_VIEW:
                case TormeraTabViews.CAPTURETV_VIEW_SETTINGSONLY:
                case TormeraTabViews.CAPTURETV_NEW_RECORDING_SETTINGS:
                case TormeraTabViews.CAPTURETV_SETUP:
                    ShowSpecialLabelInChangeProfilesDialog = true;
                    break;
                default:
                    ShowSpecialLabelInChangeProfilesDialog = false;
                    break;

            }
            switch (MainWndStatus.Instance.CurrentTabSelection)
            {
                case TormeraTabViews.WISH_LIST_VIEW:
                case TormeraTabViews.CAPTURETV_VIEW:
                case TormeraTabViews.CAPTURETV_VIEW_SETTINGSONLY:
                    {
                        // If the wish-list business logic has no Instance, the null-conditional
                        // yields null and ?? turns it into false, so the preferred media falls
                        // back to Video.
                        bool bMusicTracks = Wishlist.WishesAndSearchBusinessLogicBase.Instance?.DataModel.IsMusicTracks ?? false;
                        setUseEncodingProfilesFlags(EncodingProfileViewWith.Original, bMusicTracks ? EncodingProfilesPreferredMedia.Audio : EncodingProfilesPreferredMedia.Video);
                    }
                    break;
                case TormeraTabViews.CAPTURERADIO_VIEW:                 setUseEncodingProfilesFlags(EncodingProfileViewWith.Original, EncodingProfilesPreferredMedia.Audio); break;
                case TormeraTabViews.CAPTURETV_NEW_RECORDING_SETTINGS:  setUseEncodingProfilesFlags(EncodingProfileViewWith.Original, EncodingProfilesPreferredMedia.Both); break;
                // The setup tab always prefers Video; only the mode depends on
                // IsTormeraTVRecorder, giving Original when true and Created otherwise.
                case TormeraTabViews.CAPTURETV_SETUP:             setUseEncodingProfilesFlags(TormeraInfo.Instance.IsTormeraTVRecorder ? EncodingProfileViewWith.Original : EncodingProfileViewWith.Created, EncodingProfilesPreferredMedia.Video); break;
                case TormeraTabViews.CAPTURERADIO_NEW_RECORDING_SETTINGS:   setUseEncodingProfilesFlags(EncodingProfileViewWith.Created, EncodingProfilesPreferredMedia.Audio); break;
                case TormeraTabViews.STDRECORDING_EDIT:                 setUseEncodingProfilesFlags(EncodingProfileViewWith.Created, EncodingProfilesPreferredMedia.Both); break;
                case TormeraTabViews.VIDEORECORDING_EDIT:              setUseEncodingProfilesFlags(EncodingProfileViewWith.Created, EncodingProfilesPreferredMedia.Video); break;
                // Any tab not listed gets None, which through setUseEncodingProfilesFlags turns
                // all four enable flags off.
                default:                                    setUseEncodingProfilesFlags(EncodingProfileViewWith.None, EncodingProfilesPreferredMedia.Both); break;
            }
        }
        /// <summary>
        /// Stores both choices for the EncodingProfiles_* getters and derives the flags: for
        /// example Created with Audio gives format label on, keep-original on, audio on, video off;
        /// Original with Both gives format on, keep-original off, audio and video on; None gives
        /// all four false whatever the media.
        /// </summary>
        private void setUseEncodingProfilesFlags(EncodingProfileViewWith viewWith, EncodingProfilesPreferredMedia preferredMedia)
        {
            epViewWith = viewWith;
            epPreferredMedia = preferredMedia;
            IsFormatLabelEnabled = viewWith != EncodingProfileViewWith.None;
            ShowProfilesForKeepOriginal = viewWith == EncodingProfileViewWith.Created;
            IsAudioProfileEnabled = (viewWith != EncodingProfileViewWith.None && preferredMedia != EncodingProfilesPreferredMedia.Video);
            IsVideoProfileEnabled = (viewWith != EncodingProfileViewWith.None && preferredMedia != EncodingProfilesPreferredMedia.Audio);
        }


        /// <summary>
        /// These read epViewWith and epPreferredMedia, which setUseEncodingProfilesFlags stores;
        /// these getters raise no notifications.
        /// </summary>
        public bool EncodingProfiles_ViewWithNone       { get => epViewWith == EncodingProfileViewWith.None; }
        public bool EncodingProfiles_ViewWithOriginal   { get => epViewWith == EncodingProfileViewWith.Original; }
        public bool EncodingProfiles_ViewWithCreated    { get => epViewWith == EncodingProfileViewWith.Created; }
        public bool EncodingProfiles_AudioPreferred     { get => epPreferredMedia == EncodingProfilesPreferredMedia.Audio; }
        public bool EncodingProfiles_VideoPreferred     { get => epPreferredMedia == EncodingProfilesPreferredMedia.Video; }
        public bool EncodingProfiles_BothAudioVideo     { get => epPreferredMedia == EncodingProfilesPreferredMedia.Both; }
        #endregion Methods
    }
}
