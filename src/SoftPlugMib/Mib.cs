/*
 * Defines the enumerations for protocol, key type, segment, station type, video settings, Wi-Fi
 * channel, status, language, adapter type and adapter status. Most of them set explicit numeric
 * values.
 */
namespace SoftPlugMib
{
    public enum HomePlugProtocol
    {
        HomePlug14M = 0x00,
        HomePlug85M = 0x01,
        HomePlugAV = 0x02,
        Unkown = 0x03
    }

    public enum HomePlugKeyType
    {
        HomePlug14M85M_NEK = 0x00,
        HomePlug14M85M_DEK = 0x01,
        HomePlugAV_NMK = 0x02,
        HomePlugAV_DAK = 0x03
    }

    /// <summary>
    /// The numbers differ from HomePlugProtocol: AV is 1 here but 2 there, so a value cast from one
    /// enum to the other changes meaning.
    /// </summary>
    public enum SegmentType
    {
        HomePlug14M85M = 0x00,
        HomePlugAV = 0x01,
    }

    public enum StationType
    {
        PC = 0x00,
        PRINTER = 0x01,
        SERVER = 0x02,
        ROUTER = 0x03,
        OTHER = 0x04,
        LEAWIFI1 = 0x05,
        LEAWIFI2 = 0x06,
        LEAVIDEO1 = 0x07
    }

    /// <summary>
    /// Has no explicit values, so _640X480 is 0 and _320X240 is 1, and reordering the members
    /// changes their numbers.
    /// </summary>
    public enum StationIpVideoResolution
    {
        _640X480,
        _320X240
    }

    /// <summary>
    /// Implicit numbering applies here too: _50HZ is 0 and _60HZ is 1.
    /// </summary>
    public enum StationIpVideoRefresh
    {
        _50HZ,
        _60HZ
    }

    /// <summary>
    /// Wi-Fi channels 1 to 13; _1 is 0, so member order fixes the numbers.
    /// </summary>
    public enum StationIpWifiCanal
    {
        _1, _2, _3, _4, _5, _6, _7, _8, _9, _10, _11, _12, _13
    }

    public enum StationStatus
    {
        OK = 0x00,
        Absent = 0x01,
        Unknown = 0x02,
        SoftPlug = 0x03
    }

    public enum SoftPlugLanguage
    {
        Auto = 0x00,
        Francais = 0x01,
        English = 0x02
    }

    public enum NetPlugType
    {
        CPL14M = 0x00,
        CPL85M = 0x01,
        CPL200M = 0x02,
        CPL14MUSB = 0x03,
        CPL85MHUB = 0x04,
        UNKNOWN = 0x05
    }

    /// <summary>
    /// Absent is 0 here but 1 in StationStatus, so the two statuses cannot be compared by their
    /// numbers.
    /// </summary>
    public enum NetPlugStatus
    {
        Absent = 0x00,
        Bon = 0x01,
        Moyen = 0x02,
        Faible = 0x03,
        Mauvais = 0x04,
        LocaleOK = 0x05,
        LocalePbs = 0x06
    }
}
