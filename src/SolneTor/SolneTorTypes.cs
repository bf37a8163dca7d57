namespace SolneTor
{
    public interface ItemDisplaySetterInterface
    {
        void setItemDisplay(object item);

        void setItemPlay(object item);
    }

    public enum ActivityStateType
    {
        COMPLETED_WITH_ERRORS
    }

    public enum SourceType
    {
        eSourceTypeRadioManual,
        eSourceTypeRadioWishhunting,
        Podcast,
        tvProgram,
        enterPrisePodcastsUID,
        tvProgrammsUID
    }

    public enum ProcessingStateType
    {
        ProcessedSuccessfully
    }

    /// <summary>
    /// The engine's processing state of one item.
    /// </summary>
    public class ManagedSolneTortate : ManagedInterfaces.BindableObject
    {
        public enum Action
        {
            Cancel
        }

        public ProcessingStateType ProcessingState { get; set; }

        bool isProcessing = false;
        /// <summary>
        /// Set by the engine while it works on the item.
        /// </summary>
        public bool IsProcessing
        {
            get { return isProcessing; }
            set { SetAndNotify(ref isProcessing, value, "IsProcessing"); }
        }

        /// <summary>
        /// Raised for the engine when the user asks for an action on the item.
        /// </summary>
        public event System.Action<Action> ActionRequested;

        public void RequestAction(Action action)
        {
            ActionRequested?.Invoke(action);
        }
    }

    /// <summary>
    /// Base of images that are loaded in the background for list rows and tiles.
    /// </summary>
    public abstract class CachedImageBase
    {
    }
}
