namespace Capture
{
    /// <summary>
    /// Disclaimer the server attaches to a capture site.
    /// </summary>
    public class SiteHintsDisclaimer
    {
    }
}
