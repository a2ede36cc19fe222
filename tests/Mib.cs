/*
 * Clears every static the inventory uses between tests: new collections and config, a cleared
 * ConfigModif flag, each class's RazConfig, and the default name prefixes the other tests expect.
 */
using SoftPlugMib;

namespace Tests
{
    /// <summary>Puts the program's global inventory back to a fresh start.</summary>
    public static class Mib
    {
        public static void Reset()
        {
            SoftPlug.Segments = new Segments();
            SoftPlug.NetPlugs = new NetPlugs();
            SoftPlug.Stations = new Stations();
            SoftPlug.Config = new Config();
            SoftPlug.ConfigModif = false;
            Segment.RazConfig();
            NetPlug.RazConfig();
            Station.RazConfig();
            // InventoryTests expects names built from these prefixes, such as Net-Public and
            // NetAV-1.
            Segment.SegDefaultName14M85M = "Net";
            Segment.SegDefaultName200M = "NetAV";
            Segment.SegDefaultNamePublic = "Public";
            Segment.SegDefaultNameSecured = "Secured";
            NetPlug.DefaultUnIdentifiedPrefix = "Inconnue";
            NetPlug.DefaultIdentifiedPrefix = "NetPlug";
        }
    }
}
