// Imported by SolneTor/GlobalItemDisplayDataModel.cs; no type from it is used there.
namespace FFTrim.FFProperty
{
}
