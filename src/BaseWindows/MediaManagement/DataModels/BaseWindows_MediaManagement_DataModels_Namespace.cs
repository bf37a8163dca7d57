// Imported by IxroVex/Artist_WishItemDataModel.cs (alias MM_DataModels); no type from it is used there.
namespace BaseWindows.MediaManagement.DataModels
{
}
