using System;
using System.Collections.Generic;

namespace Wishlist
{
    /// <summary>
    /// Common part of all wishes: the server UID of the wished artist, album, compilation or track
    /// and the artist name. Two wishes are the same wish when they are of the same kind and their
    /// names match (see compareArtistAndTitle in the subclasses); the UID is not compared.
    /// </summary>
    public abstract class BaseWish
    {
        /// <summary>
        /// Placeholder UID given to wishes whose UID is not known yet (for example artists added
        /// by name from the radio view); it has to be resolved on the server before use.
        /// </summary>
        private const string UndefinedWishUid = "UNDEFINED_WISH_UID";

        /// <summary>
        /// Set by the wishes tab business logic; executes add/remove operations on the current
        /// wishlist. Null while the wishes tab is not initialized.
        /// </summary>
        public static Action<List<BaseWish>, WishOperation> wishOperationHandler = null;

        protected BaseWish(string wishUid)
        {
            WishUid = wishUid;
        }

        public string WishUid { get; private set; }

        public string Artist { get; protected set; }

        public static bool isValidWishUid(string wishUid)
        {
            return !string.IsNullOrWhiteSpace(wishUid) && wishUid != UndefinedWishUid;
        }

        public bool isSameWish(BaseWish otherWish)
        {
            if (otherWish == null)
            {
                return false;
            }
            if (ReferenceEquals(this, otherWish))
            {
                return true;
            }
            return compareArtistAndTitle(otherWish);
        }

        protected abstract bool compareArtistAndTitle(BaseWish otherWish);

        public abstract string getNameForNewWishlistCreatedFromThisWish();

        public virtual string toLog()
        {
            return $"[wishUid = '{WishUid}']";
        }
    }
}
