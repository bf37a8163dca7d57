namespace ManagedInterfaces
{
    /// <summary>
    /// Something that a critical operation (for example the start of a video session) could
    /// disturb, or that must react to it.
    /// </summary>
    public interface ICODisturberManaged
    {
        bool isDisturbing(CriticalOperationType coType);
        void onCOInitiated(CriticalOperationType coType);
        void onCOFinalized(CriticalOperationType coType);
    }
}
