// Imported by TVPrograms/TVProgramsBusinessLogic.cs; no type from it is used there.
namespace ManagedTormeraPlayer
{
}
