/*
 * Version constants store the major and minor numbers as hex digits, so V1_8 is 0x108.
 */
namespace TeldeRel
{
    public struct HomePlugFirmwareVersion
    {
        public const int V1_5 = 0x105;
        public const int V1_6 = 0x106;
        public const int V1_8 = 0x108;
    }
}
