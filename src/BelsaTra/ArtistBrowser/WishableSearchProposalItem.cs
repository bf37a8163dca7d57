namespace BelsaTra.ArtistBrowser
{
    /// <summary>
    /// A proposal that can be put on the wishlist.
    /// </summary>
    public abstract class WishableSearchProposalItem : SearchProposalItem, Wishlist.IWishableItem
    {
        private bool wished;
        private Wishlist.BaseWish wishItem;

        protected WishableSearchProposalItem(SearchProposals proposalType) : base(proposalType)
        {
        }

        public bool IsWished
        {
            get { return wished; }
        }

        public bool isWished()
        {
            return wished;
        }

        public void setWished(bool wished)
        {
            this.wished = wished;
            Notify(nameof(IsWished));
        }

        /// <summary>
        /// The wish for this proposal, created on first use.
        /// </summary>
        public Wishlist.BaseWish getWishItem()
        {
            if (wishItem == null)
            {
                wishItem = createWishItem();
            }
            return wishItem;
        }

        protected abstract Wishlist.BaseWish createWishItem();
    }
}
