// Imported by IxroVex/AutoRipContext/RipperManager.cs; no type from it is used there.
namespace TormeraPlayer.PlayerContext.Player
{
}
