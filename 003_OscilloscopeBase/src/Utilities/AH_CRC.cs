/*
 * Adds every byte into a uint, letting the sum wrap, and returns its two's complement negation.
 */
namespace OscilloscopeBase.Utilities
{
    public class AH_CRC
    {
        public static uint GetChecksum(byte[] data)
        {
            uint checksum = 0;

            for (int i = 0; i < data.Length; i++)
            {
                checksum = checksum + data[i];
            }

            checksum = ~checksum + 0x1;

            return checksum;
        }
    }
}
