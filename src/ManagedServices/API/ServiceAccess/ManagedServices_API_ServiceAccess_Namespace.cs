// Imported by IxroVex/WishlistJobSettingsDialogDataModel.cs; no type from it is used there.
namespace ManagedServices.API.ServiceAccess
{
}
