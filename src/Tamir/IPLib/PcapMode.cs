/*
 * Two pcap modes, with Capture as 0 and Statistics as 1.
 */
namespace Tamir.IPLib
{
    public enum PcapMode
    {
        Capture = 0x00,
        Statistics = 0x01
    }
}
