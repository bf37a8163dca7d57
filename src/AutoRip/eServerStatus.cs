namespace AutoRip
{
    /// <summary>
    /// Connection state of a running stream as shown in the station list.
    /// </summary>
    public enum eServerStatus
    {
        Status_WAITING_FOR_DATA,
        Status_RECEIVING,
        Status_ANALYZING_STREAM,
        Status_OPENING_CONNECTION,
        Status_WAITING_FOR_META
    }
}
