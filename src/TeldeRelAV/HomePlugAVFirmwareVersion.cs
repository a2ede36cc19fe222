/*
 * Holds a single AV firmware version, where 0x104 stands for V1_4, in the same hex major.minor
 * form.
 */
namespace TeldeRelAV
{
    public struct HomePlugAVFirmwareVersion
    {
        public const int V1_4 = 0x104;
    }
}
