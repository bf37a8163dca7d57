// Imported by IxroVex/LivingItemDisplayData.cs; no type from it is used there.
namespace TormeraUtils
{
}
