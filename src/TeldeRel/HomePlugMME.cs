/*
 * Lists the message type codes and the MID codes as enums with explicit values. Neither enum has
 * contiguous numbering, so looping over a numeric range hits values that match no member. Casting
 * such a value still gives a valid enum value, but it has no name.
 */
using System.Net.NetworkInformation;

namespace TeldeRel
{
    /// <summary>
    /// Codes jump from 8 to 16 and from 20 to 25, so 9 to 15 are unnamed, and new members must keep
    /// their exact numbers.
    /// </summary>
    public enum HomePlugMETYPE
    {
        ChannelEstimationRequest = 0,
        ChannelEstimationResponse = 1,
        VendorSpecific = 2,
        ReplaceBridgeAddress = 3,
        SetNetworkEncryptionKey = 4,
        MulticastWithResponse = 5,
        NetworkEncryptionKeyConfirm = 6,
        ParametersAndStatisticsRequest = 7,
        ParametersAndStatisticsResponse = 8,
        BootRom = 16,
        VendorSpecificFromHost = 18,
        VendorSpecificToHost = 19,
        EncryptionKeyTag = 20,
        SetLocalParameters = 25,
        NetworkStatistics = 26,
        BridgingCharacteristics = 30,
        SetTransmitCharacteristics = 31
    }

    /// <summary>
    /// Members are listed in ascending value order. The values run from 1 up to 142, with wide gaps
    /// between them.
    /// </summary>
    public enum HomePlugMID
    {
        LoaderGetDeviceVersion = 1,
        LoaderStartFirmware = 2,
        LoaderWriteMemory = 4,
        LoaderReadMemory = 9,
        GetDeviceDescription = 16,
        LoaderReadNvmData = 21,
        LoaderWriteNvmData = 22,
        GetChannelCapacities = 24,
        GetExtendedChannelCharacteristics = 25,
        GetFirmwareVersion = 32,
        GetNetworkEncryptionKey = 33,
        GetLocalBridgeTable = 39,
        GetRemoteBridgeTable = 66,
        ReadMemory = 101,
        LoaderResetToSecondaryLoader = 103,
        LoaderReset = 127,
        LoaderGetModuleData = 128,
        LoaderSetModuleData = 129,
        LoaderCommitModules = 130,
        LoaderEraseNvmSectors = 140,
        LoaderGetNvmParameters = 141,
        LoaderSetNvmParameters = 142
    }

}
