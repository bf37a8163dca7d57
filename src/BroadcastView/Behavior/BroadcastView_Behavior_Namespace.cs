// Imported by Dashboard/DashboardDataModel.cs; no type from it is used there.
namespace BroadcastView.Behavior
{
}
