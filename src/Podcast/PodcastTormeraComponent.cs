using ManagedInterfaces;

namespace Podcast
{
  /// <summary>
  /// Starts and stops the podcast module and hands its business logic to the shared player logic.
  /// </summary>
  public class PodcastTormeraComponent : ITormeraComponent
  {
    public override bool initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
    {
      this.businessLogic = new PodcastBusinessLogic(tormeraInterfaces);
      IxroVex.ItemDisplayAndPlayerBusinessLogic.Instance.setPodcastBusinessLogic(this.businessLogic);
      return true;
    }
    public override void uninitializeComponent()
    {
      // Nothing to release if initialisation never ran.
      if (this.businessLogic != null) { this.businessLogic.unitializePodcasts(); }
    }

    private PodcastBusinessLogic businessLogic = null;
    public PodcastBusinessLogic getBusinessLogic() { return this.businessLogic; }
  }
}
