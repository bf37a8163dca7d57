namespace AutoRip
{
    /// <summary>
    /// Stream container and codec of a radio stream, as the server sends it in streamType (an
    /// int). The callers use three naming schemes for the same values: the server's ST_ names, the
    /// kernel's codec names (aacp_stream, wma_stream) and the Windows Media names used when a WMA
    /// hunting server is looked for. The latter two are aliases of the ST_ values.
    /// </summary>
    public enum eStreamType
    {
        UNSPECIFIED = 0,
        ST_ICY_MP3 = 1,
        ST_ICY_AAC = 2,
        ST_ASF_WMA = 3,
        ST_ASF_MP3 = 4,
        ST_MP3 = 5,

        aacp_stream = ST_ICY_AAC,
        wma_stream = ST_ASF_WMA,

        StreamType_WindowsMedia = ST_ASF_WMA,
        StreamType_WindowsMedia_Play = ST_ASF_MP3
    }
}
