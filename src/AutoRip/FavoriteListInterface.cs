namespace AutoRip
{
    /// <summary>
    /// A favourite list (implemented by IxroVex.Favorites.FavoriteList).
    /// </summary>
    public interface FavoriteListInterface
    {
        string Name { get; }
    }
}
