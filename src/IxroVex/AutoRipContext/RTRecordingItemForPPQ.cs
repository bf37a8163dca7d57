/*
 * Wraps a recording's item data as a post-processing queue job: its state starts as Waiting and
 * changes only through setState, the queue GUI is told no actions are allowed, and UpdateText
 * writes the queue description onto the wrapped data.
 */
using SolneTor;
using PostProcessing;

namespace IxroVex.AutoRipContext
{
    public class RTRecordingItemForPPQ : PPQJob
    {
        private JobStateType _jobState;
        private TormeraItemData _itemData = null;

        public RTRecordingItemForPPQ(TormeraItemData itmData)
        {
            _itemData = itmData;
            _jobState = JobStateType.Waiting;
        }

        public override JobStateType getState()
        {
            return _jobState;
        }
        public override bool NoActionsAllowedInPpqGui()
        {
            return true;
        }
        public void setState(JobStateType st)
        {
            _jobState = st;
        }

        public void UpdateText(string txt)
        {
            _itemData.DescriptionInPPQ = txt;
        }
    }
}
