/*
 * States of the buy-now button; None is 0 and thus the default.
 */
namespace ManagedInterfaces
{
    public enum EnumBuyNowButtonStateType
    {
        None,
        AD_ONLY,
        waitForUserUnavailable,
        waitForUserBuy,
        waitForUserUpgrade
    }
}
