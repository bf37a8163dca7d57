using System.Collections.Generic;

namespace jData.events
{
    /// <summary>
    /// Base of every event the servers push.
    /// </summary>
    public class TormeraAPIEventBase
    {
        public string functionality { get; set; }
    }

    /// <summary>
    /// Event that belongs to a living resource of the client.
    /// </summary>
    public class LivingAPIEventBase : TormeraAPIEventBase
    {
        public string resource { get; set; }
        public int revision { get; set; }
    }

    /// <summary>
    /// Batch of events of one session.
    /// </summary>
    public class EventList
    {
        public string session { get; set; }
        public int? sequenceNumber { get; set; }
        public List<TormeraAPIEventBase> events { get; set; }
    }

    /// <summary>
    /// Answer to a session ping.
    /// </summary>
    public class SessionPong : TormeraAPIEventBase
    {
        public string time { get; set; }
    }

    /// <summary>
    /// The server ended a living resource.
    /// </summary>
    public class ResourceTerminated : LivingAPIEventBase
    {
    }

    /// <summary>
    /// The server asks for several tracks of the local collection.
    /// </summary>
    public class GetMultipleLocalTracks : TormeraAPIEventBase
    {
    }

    /// <summary>
    /// Corrected cut position of a recorded track.
    /// </summary>
    public class TrackBaseRealignment : TormeraAPIEventBase
    {
        public string songID { get; set; }
        public string streamUID { get; set; }
        public bool keep { get; set; }
    }
}
