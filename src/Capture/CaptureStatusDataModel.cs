using ManagedInterfaces;

namespace Capture
{
    /// <summary>
    /// Status shown for a capture view.
    /// </summary>
    public abstract class CaptureStatusDataModel : BindableObject
    {
    }

    /// <summary>
    /// Status shown for the video capture view.
    /// </summary>
    public abstract class IVideoStatusDataModel : CaptureStatusDataModel
    {
    }
}
