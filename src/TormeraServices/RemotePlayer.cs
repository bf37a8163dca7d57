// Imported by GlobalPlayer/ItemPlayerBase.cs and GlobalPlayer/PlayList.cs; no type from it is used.
namespace TormeraServices.RemotePlayer
{
}
