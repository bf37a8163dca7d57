/*
 * Holds the state of a video session that picks from captured items, and derives flag properties
 * from the CapturedItems collection. Starting a session first turns off automatic video download
 * in the data model, then hands over to the base start. UpdateProps recomputes HasItems,
 * HasOneItem, HasManyItems and FrontItem from the collection count, so it has to run after every
 * change to CapturedItems, as resetSession does after clearing.
 */
using System.Collections.ObjectModel;

namespace Capture
{
    public abstract class IPickVideoSession : VideoSession
    {
        public ObservableCollection<CapturedItem> CapturedItems { get; protected set; }
		
        PickVideoSessionState state = PickVideoSessionState.Idle;
        bool hasOneItem = false;
        bool hasManyItems = false;
        CapturedItem frontItem = null;		

        public IPickVideoSession( ICaptureDataModel dataModel )
            : base(dataModel, CaptureSessionMethod.PickVideo, CaptureFeature.VideoRecording )
        {
            CapturedItems = null;
        }

        public override bool startCaptureSession( CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false )
        {
            // Auto-download is turned off before the base start runs and is not restored here,
            // whatever the base start returns.
            _dataModel.VideoDataModel.setAutoDownloadVideo( false );

            return base.startCaptureSession( sessionInfo, runConfigurationWizard );
        }

        public void resetSession()
        {
            CapturedItems.Clear();

            UpdateProps();
        }

        protected void UpdateProps()
        {
            // Example: with 2 items, HasItems and HasManyItems become true, HasOneItem false, and
            // FrontItem is the item at index 0; with 0 items all three flags are false and
            // FrontItem is null.
            HasItems = (CapturedItems.Count > 0);
            HasOneItem = (CapturedItems.Count == 1);
            HasManyItems = (CapturedItems.Count > 1);

            FrontItem = HasItems ?  CapturedItems[0] : null;
        }

        public PickVideoSessionState State
        {
            get { return state; }
            protected set
            { 
                SetAndNotify( ref state, value, "State" );
            }
        }

        public bool HasOneItem
        {
            get { return hasOneItem; }
            set
            {
                SetAndNotify( ref hasOneItem, value, "HasOneItem" );
            }
        } 

        public bool HasManyItems
        {
            get { return hasManyItems; }
            set
            {
                SetAndNotify( ref hasManyItems, value, "HasManyItems" );
            }
        } 

        public CapturedItem FrontItem
        {
            get { return frontItem; }
            set
            {
                SetAndNotify( ref frontItem, value, "FrontItem" );
            }
        }

       
    }


}
