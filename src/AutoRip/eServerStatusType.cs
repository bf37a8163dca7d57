namespace AutoRip
{
    /// <summary>
    /// Status codes the recording kernel reports for a stream (RTBusinessLogic.UpdateServerStatus
    /// receives them as int).
    /// </summary>
    public enum eServerStatusType
    {
        PLAYING,
        TWOTIMEOUT,
        MULTIPLEXINFO,
        FILEOPEN,
        HEADERMISSING,
        CLOSED
    }
}
