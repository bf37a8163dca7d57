// Imported by Dialog_API/DialogAPIData.cs; no type from it is used there.
namespace jAudiolicense
{
}
