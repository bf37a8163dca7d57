// Imported by IxroVex/AutoRipContext/MediaItemIDHelper.cs and IxroVex/AutoRipContext/QueryBuilder.cs; no type from it is used there.
namespace common
{
}
