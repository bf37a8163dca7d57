// Imported by SearchMusic/SearchMusicDataModel.cs; no type from it is used there.
namespace RS.Utils.Execution
{
}
