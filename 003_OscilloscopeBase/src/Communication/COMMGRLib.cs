namespace OscilloscopeBase.Communication
{
    /// <summary>
    /// Byte-order helpers for the controller frames. The frames are big-endian, while BinaryWriter
    /// and BinaryReader are little-endian, so every multi-byte field goes through ReverseBytes on
    /// its way in and out.
    /// </summary>
    public class COMMGRLib
    {
        public COMMGRLib()
        {
        }

        /// <summary>
        /// Swaps the two bytes, e.g. 0x42A1 gives 0xA142.
        /// </summary>
        public ushort ReverseBytes(ushort value)
        {
            return (ushort)((value >> 8) | (value << 8));
        }

        /// <summary>
        /// Reverses the four bytes, e.g. 0x11223344 gives 0x44332211.
        /// </summary>
        public uint ReverseBytes(uint value)
        {
            return (value >> 24) | ((value >> 8) & 0x0000FF00) | ((value << 8) & 0x00FF0000) | (value << 24);
        }

        /// <summary>
        /// Reverses the eight bytes.
        /// </summary>
        public ulong ReverseBytes(ulong value)
        {
            return ((ulong)ReverseBytes((uint)value) << 32) | ReverseBytes((uint)(value >> 32));
        }
    }
}
