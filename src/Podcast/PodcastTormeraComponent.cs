/*
 * Connects the podcast business logic to the host component lifecycle. initializeBussinessLogic
 * creates the logic and registers it with the shared display and player logic. startUp then
 * initializes podcasts and registers the reconnect handler, so it needs the initialize step first.
 * uninitializeComponent tears the logic down only if it exists.
 */
using ManagedInterfaces;

namespace Podcast
{
  public class PodcastTormeraComponent : ITormeraComponent
  {
    public override bool initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
    {
      this.businessLogic = new PodcastBusinessLogic(tormeraInterfaces);
      IxroVex.ItemDisplayAndPlayerBusinessLogic.Instance.setPodcastBusinessLogic(this.businessLogic);
      return true;
    }
    /// <summary>
    /// The recorded-episodes file and the subscribed episodes, refreshed when the internet is back.
    /// </summary>
    public override System.Threading.Tasks.Task startUp()
    {
      this.businessLogic.initializePodcasts();
      IxroVex.InternetStatus.Instance.addInternetReconnectedAction(this.businessLogic.onInternetReconnected);
      // All work runs synchronously before this already completed task is returned.
      return System.Threading.Tasks.Task.CompletedTask;
    }
    public override void uninitializeComponent()
    {
      // The null check allows uninitialize to run even if initialization never happened.
      if (this.businessLogic != null) { this.businessLogic.unitializePodcasts(); }
    }

    private PodcastBusinessLogic businessLogic = null;
    public PodcastBusinessLogic getBusinessLogic() { return this.businessLogic; }
  }
}
