namespace Wishlist
{
    /// <summary>
    /// Operation passed to BaseWish.wishOperationHandler. The callers use three spellings for the
    /// same two operations (search: AddWish/RemoveWish, radio view: eAdd, handler:
    /// AddToTheCurrentWishlist/RemoveFromTheCurrentWishlist); they share values so that every
    /// caller reaches the handler's cases.
    /// </summary>
    public enum WishOperation
    {
        AddToTheCurrentWishlist,
        RemoveFromTheCurrentWishlist,
        AddWish = AddToTheCurrentWishlist,
        RemoveWish = RemoveFromTheCurrentWishlist,
        eAdd = AddToTheCurrentWishlist,
    }
}
