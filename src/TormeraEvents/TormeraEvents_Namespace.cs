// Imported by IxroVex/AutoRipContext/RTDataModel.cs; no type from it is used there.
namespace TormeraEvents
{
}
