using System.Collections.Generic;

namespace jData.broadcaststream.radio
{
    /// <summary>
    /// Stream with its mirrors and the data needed to cut its tracks by fingerprint.
    /// </summary>
    public class ExtendedStreambase : jData.broadcast.radio.StreamBase
    {
        public List<string> mirrors { get; set; }
        public string fingerprintSecret { get; set; }
        public bool fingerprintRecording { get; set; }
        public int silenceLength { get; set; }
        public int offsetFromTagChange { get; set; }
        public int preSearchWindowSize { get; set; }
        public int postSearchWindowSize { get; set; }
        public int prePad { get; set; }
        public int postPad { get; set; }
    }
}
