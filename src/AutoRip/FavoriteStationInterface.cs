namespace AutoRip
{
    /// <summary>
    /// A station in a favourite list (implemented by IxroVex.Favorites.FavoriteStation).
    /// </summary>
    public interface FavoriteStationInterface
    {
        string Id { get; }
        int sortIndex { get; set; }
    }
}
