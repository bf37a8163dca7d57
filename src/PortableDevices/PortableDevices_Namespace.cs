// Imported by SolneTor/ConverterTrack.cs; no type from it is used there.
namespace PortableDevices
{
}
