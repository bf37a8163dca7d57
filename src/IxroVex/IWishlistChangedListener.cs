/*
 * Declares callbacks that receive the wish items added to a wishlist or removed from it, each as
 * an enumerable batch.
 */
using System.Collections.Generic;

namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public interface IWishlistChangedListener
    {
        void onWishesAdded(IEnumerable<WishItem> addedWishes);
        void onWishesRemoved(IEnumerable<WishItem> removedWishes);
    }

    //-----------------------------------------------------------------------//
}
