namespace IxroVex
{
  /// <summary>
  /// Class, that tells how many tiles are needed in the 8 broadcasting views
  /// </summary>
  public class BroadcastViewsTilesInfo
  {
    public BroadcastViewsTilesInfo()
    {
      // Both counts start at 1, so an unset value never yields zero tiles.
      RowTilesCount_WithoutLeftSide = RowTilesCount_IncludingLeftSide = 1;
    }
    public int RowTilesCount_WithoutLeftSide { get; set; }
    public int RowTilesCount_IncludingLeftSide { get; set; }
  }      
}
