using SolneTor;

namespace CaptureCore
{
    /// <summary>
    /// The engine's item record behind a captured stream.
    /// </summary>
    public abstract class CaptureCoreTormeraItemBase
    {
        public abstract ActivityStateType ActivityState { get; }

        public abstract bool IsInMO { get; }

        public abstract bool IsFailed { get; }

        public abstract bool isRunning();
    }
}
