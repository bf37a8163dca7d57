// Imported by IxroVex/TVProgramsPlayer.cs; no type from it is used there.
namespace Microsoft.Shell
{
}
