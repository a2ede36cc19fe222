/*
 * Lists 16-bit AV message type codes. All but CMBridgingInfo (0x6020) fall in the 0xA0xx range.
 */
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace TeldeRelAV
{
    /// <summary>
    /// Every value is a multiple of 4, from 0xA000 to 0xA050, so the lowest two bits are always
    /// zero.
    /// </summary>
    public enum HomePlugAV_MMTYPE
    {
        CMBridgingInfo = 0x6020,
        GetDeviceVersion = 0xA000,
        StartMac = 0xA00C,
        GetNvmParameters = 0xA010,
        ResetDevice = 0xA01C,
        WriteModuleData = 0xA020,
        ReadModuleData = 0xA024,
        CommitModules = 0xA028,
        LinkStatistics = 0xA030,
        NetworkInfo = 0xA038,
        SetEncryptionKey = 0xA050
    }
}
