/*
 * Pre-buy-now feature values: T24_BatchRecording is zero, T24_BatchRecording_End is one.
 */
namespace ManagedInterfaces
{
    public enum preBuyNowFeatures
    {
        T24_BatchRecording,
        T24_BatchRecording_End
    }
}
