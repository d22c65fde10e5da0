/*
 * Pairs a ScopeChannel with a DeviceInfo; the constructor sets both references, either may be
 * null, and both can be replaced through their setters.
 */
using OscilloscopeBase.Model;

namespace OscilloscopeBase.General
{
    /// <summary>
    /// Oscilloscope's Channel and Device Pair
    /// </summary>
    public class ScopeDevice
    {
        private ScopeChannel ch = null;
        public ScopeChannel Channel
        {
            get { return ch; }
            set { ch = value; }
        }

        private DeviceInfo deviceInfo = null;
        public DeviceInfo DeviceInfo
        {
            get { return deviceInfo; }
            set { deviceInfo = value; }
        }

        public ScopeDevice(DeviceInfo deviceInfo, ScopeChannel channel)
        {
            this.DeviceInfo = deviceInfo;
            this.Channel = channel;
        }
    }
}
