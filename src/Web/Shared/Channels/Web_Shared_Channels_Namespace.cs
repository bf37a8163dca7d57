// Imported by IxroVex/AutoRipContext/MediaItemIDHelper.cs; no type from it is used there.
namespace Web.Shared.Channels
{
}
