namespace Wishlist
{
    /// <summary>
    /// A list row (artist, album, compilation or track) that can be wished and shows a wished mark.
    /// </summary>
    public interface IWishableItem
    {
        bool isWished();

        void setWished(bool wished);

        BaseWish getWishItem();
    }
}
