/*
 * Declares the seven wishlist states, four fulfilling job types and four fulfillment reasons.
 * Values count from 0 in declaration order, so Idle, Unlimited and Exhausted are the defaults.
 * Exhausted exists in both WishlistState and WishlistFulfillmentReason, with a different number in
 * each.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public enum WishlistState
    {
        Idle,
        Fulfilling,
        AwaitingNewWishes,
        Stopping,
        Fulfilled,
        Exhausted,
        Stopped
    }

    //-----------------------------------------------------------------------//

    public enum FulfillingJobType
    {
        Unlimited,
        FilesCount,
        DataAmount,
        EndTime
    }

    //-----------------------------------------------------------------------//

    public enum WishlistFulfillmentReason
    {
        Exhausted,
        Fulfilled,
        ReachedLimit,
        Stopped
    }

    //-----------------------------------------------------------------------//
}
