// Namespaces that files import with `using` but from which no type is used.
// An empty declaration is enough for the directive to compile.
// IxroVex.Dialog_API is deliberately absent: it would shadow the top-level Dialog_API namespace for
// every `Dialog_API.X` written inside namespace IxroVex (TormeraUpdateGuiData.cs, MainWndCommands.cs).

namespace IxroVex.AudioCutter
{
}

namespace IxroVex.BaseServices
{
}

namespace IxroVex.ComAudi
{
}

namespace IxroVex.Controls
{
}

namespace IxroVex.Converter
{
}

namespace IxroVex.Cookies
{
}

namespace IxroVex.Dialogs
{
}

namespace IxroVex.EnhancedStatusbar
{
}

namespace IxroVex.EqualizerMixer
{
}

namespace IxroVex.JukeBox
{
}

namespace IxroVex.Managed
{
}

namespace IxroVex.Metadata
{
}

namespace IxroVex.OfflineSecurity
{
}

namespace IxroVex.PlayLater
{
}

namespace IxroVex.RecentlyPlayed
{
}

namespace IxroVex.RipStatus
{
}

namespace IxroVex.StreamPlayer
{
}

namespace IxroVex.StreamRecording
{
}

namespace IxroVex.TV
{
}

namespace IxroVex.Tagging
{
}

namespace IxroVex.TormeraServerAPI.RequestParams
{
}

namespace IxroVex.TrackSearch
{
}

namespace IxroVex.UpdateCheckManager
{
}

namespace IxroVex.WaitUpdateComponent
{
}

namespace IxroVex.jDataExtension
{
}
