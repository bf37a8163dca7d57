// Imported by IxroVex/AutoRipContext/RTListDataContext.cs; no type from it is used there.
namespace TormeraEnums
{
}
