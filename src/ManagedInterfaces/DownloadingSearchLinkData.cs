/*
 * Class with no members; instances carry nothing beyond their type.
 */
namespace ManagedInterfaces
{
    public class DownloadingSearchLinkData
    {
    }
}
