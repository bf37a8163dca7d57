// Imported by GlobalPlayer/ItemPlayerBase.cs and GlobalPlayer/PlayList.cs; no type from it is used there.
namespace TormeraServices.RemotePlayer
{
}
