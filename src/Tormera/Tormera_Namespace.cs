// Imported by ManagedConfig/CommonConfig.cs; no type from it is used there.
namespace Tormera
{
}
