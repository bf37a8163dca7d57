// Imported by IxroVex/WishesTabDataModel.cs; no type from it is used there.
namespace HorizontalSlidingList
{
}
