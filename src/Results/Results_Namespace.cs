// Imported by IxroVex/LivingItemDisplayData.cs and IxroVex/Podcast_LivingItemDisplayData.cs; no type from it is used there.
namespace Results
{
}
