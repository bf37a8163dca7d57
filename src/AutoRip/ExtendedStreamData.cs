using System.Collections.Generic;

namespace AutoRip
{
    /// <summary>
    /// Mirror URLs plus the fingerprint and cut settings a wish-hunting recording is started with
    /// (from the server's ExtendedStreambase).
    /// </summary>
    public class ExtendedStreamData
    {
        public List<string> mirrorUrlList = new List<string>();
        public string fingerprintSecret;
        public bool fingerprintRecording;
        public int silenceLength;
        public int offsetFromTagChange;
        public int preSearchWindowSize;
        public int postSearchWindowSize;
        public int prePad;
        public int postPad;
    }
}
