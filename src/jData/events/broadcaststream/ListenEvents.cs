namespace jData.events.broadcaststream
{
    /// <summary>
    /// The server asks the client to record a stream that plays wished tracks (wish hunting).
    /// </summary>
    public class StartListen : TormeraAPIEventBase
    {
        public jData.broadcaststream.radio.ExtendedStreambase stream { get; set; }
    }

    /// <summary>
    /// The server withdraws one StartListen of a stream.
    /// </summary>
    public class StopListen : TormeraAPIEventBase
    {
        public string streamUID { get; set; }
    }
}
