/*
 * Result of one stream join: output file path and success flag, read-only outside the class.
 */
namespace ManagedInterfaces
{
    public class AdaptiveStreamingJoinResult
    {
        public AdaptiveStreamingJoinResult(string filePath, bool isSuccessful)
        {
            FilePath = filePath;
            IsSuccessful = isSuccessful;
        }

        public string FilePath { get; private set; }
        public bool IsSuccessful { get; private set; }
    }
}
