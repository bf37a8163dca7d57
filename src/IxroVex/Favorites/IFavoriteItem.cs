namespace IxroVex.Favorites
{
    /// <summary>
    /// A favourite artist or stream.
    /// </summary>
    public interface IFavoriteItem
    {
        int ItemId { get; }
        string Uid { get; }
        string Name { get; }
    }
}
