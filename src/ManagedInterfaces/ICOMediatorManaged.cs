/*
 * Mediator of critical operations: accepts an ICODisturberManaged and registers a disturber.
 */
namespace ManagedInterfaces
{
    public interface ICOMediatorManaged
    {
        void SetDisturber(ICODisturberManaged disturber);
        void RegisterDisturber();
    }
}
