/*
 * Read-only access to the folder path set for podcasts.
 */
namespace ManagedInterfaces
{
    public interface IPodcastConfig
    {
        string PodcastFolder { get; }
    }
}
