// Imported by IxroVex/WishesVisualTreeDataModel.cs (alias MM_DialogDataModels); no type from it is used there.
namespace BaseWindows.MediaManagement.DialogData_Models
{
}
