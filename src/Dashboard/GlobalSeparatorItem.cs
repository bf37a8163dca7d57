/*
 * List entry with no track and no state beyond the base item.
 */
using static GlobalPlayer.CNGlobalPlayer;


namespace Dashboard
{
  public class GlobalSeparatorItem : GlobalItem
  {
    public GlobalSeparatorItem() : base(null)
    {

    }
  }
}
