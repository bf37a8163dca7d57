// Imported by Wishlist/WishesAndSearchBusinessLogicBase.cs; no type from it is used there.
namespace MFSearchandWishes.FileImporters
{
}
