/*
 * Plain data record that pairs a captured URL with its browser, site-hint key and queue flag.
 */
#nullable disable
namespace Capture
{
  public class BrowserUrl
  {
    public string Url { get; set; }

    public string BrowserId { get; set; }

    public string SiteHintSourceKey { get; set; }

    public bool IsQueueRecordable { get; set; }
  }
}
