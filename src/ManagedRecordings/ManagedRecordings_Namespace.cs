// Imported by IxroVex/EncodingProfilesDataModel.cs; no type from it is used there.
namespace ManagedRecordings
{
}
