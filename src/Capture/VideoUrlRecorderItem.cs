/*
 * Pairs a URL with an integer Id that is -1 until set.
 */
#nullable disable
namespace Capture
{
  public class VideoUrlRecorderItem
  {
    public string Url { get; set; }

    public int Id { get; set; }

    public VideoUrlRecorderItem()
    {
      this.Id = -1;
    }
  }
}
