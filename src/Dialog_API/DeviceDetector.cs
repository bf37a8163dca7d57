using System.Collections.Generic;

namespace Dialog_API
{
    /// <summary>
    /// The portable devices reported to the messaging server. The devices themselves are found by
    /// the engine (Source); without it none are reported.
    /// </summary>
    public class DeviceDetector
    {
        public class DetectedDevice
        {
            public string name;
            public string os;
            public string vendor;
        }

        public static System.Func<IEnumerable<DetectedDevice>> Source;

        public IReadOnlyList<DetectedDevice> GetDetectedDevices()
        {
            return new List<DetectedDevice>(Source?.Invoke() ?? new DetectedDevice[0]);
        }
    }
}
