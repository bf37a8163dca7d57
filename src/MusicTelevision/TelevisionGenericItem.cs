using GlobalPlayer;

namespace MusicTelevision
{
    /// <summary>
    /// A music television item played by the global player.
    /// </summary>
    public class TelevisionGenericItem : PlayableItem
    {
    }
}
