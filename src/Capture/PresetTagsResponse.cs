namespace Capture
{
    /// <summary>
    /// The answer to the request for preset session tags.
    /// </summary>
    public class PresetTagsResponse
    {
    }
}
