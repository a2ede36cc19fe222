using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SoftPlugMib;
using SoftPlugNetIf;
using SoftPlugScrut;
using LorroTo;

namespace Tests
{
    /// <summary>
    /// The adapters' stand-in (stubs/PlugSim) on the far end of the tests' network, playing the
    /// adapters the test writes; its stdout lines (one per change of state) are kept.
    /// </summary>
    public sealed class PlugSimRunner : IDisposable
    {
        static readonly string Exe = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(PlugSimRunner).Assembly.CodeBase).LocalPath),
            "../../../../stubs/PlugSim/bin/Debug/net48/PlugSim.exe"));
        readonly string settings = Path.GetTempFileName();
        readonly List<string> lines = new List<string>();
        Process process;

        public PlugSimRunner(string _adapters)
        {
            Start(_adapters);
        }

        /// <summary>(Re)starts the stand-in with these &lt;Adapter&gt; elements.</summary>
        public void Start(string _adapters)
        {
            Stop();
            File.WriteAllText(settings, "<PlugSim>" + _adapters + "</PlugSim>");
            process = TestNetwork.StartThere("mono", Exe + " " + settings + " " + TestNetwork.There);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            if (!Until(() => Lines.Exists(l => l.StartsWith("ready")), 20000))
                throw new Exception("PlugSim did not start: " + process.StandardError.ReadToEnd());
        }

        public List<string> Lines
        {
            get { lock (lines) return new List<string>(lines); }
        }

        public bool Logged(string _line)
        {
            return Until(() => Lines.Contains(_line), 15000);
        }

        void Stop()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        public void Dispose()
        {
            Stop();
            File.Delete(settings);
        }

        /// <summary>Waits up to _ms for the condition; exceptions (e.g. a missing object) count as false.</summary>
        public static bool Until(Func<bool> _condition, int _ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            do
            {
                try
                {
                    if (_condition())
                        return true;
                }
                catch
                {
                }
                Thread.Sleep(200);
            } while (sw.ElapsedMilliseconds < _ms);
            return false;
        }

        public static string Adapter(string _mac, string _kind, bool _local, string _firmware, string _dek, string _nek, string _stations, int _rate = 0)
        {
            return "<Adapter mac=\"" + _mac + "\" kind=\"" + _kind + "\" local=\"" + (_local ? "true" : "false") + "\" firmware=\"" + _firmware +
                   "\" dek=\"" + _dek + "\" nek=\"" + _nek + (_rate > 0 ? "\" rate=\"" + _rate : "") + "\">" + _stations + "</Adapter>";
        }

        public static string Station(string _mac, int _ip)
        {
            return "<Station mac=\"" + _mac + "\" ip=\"" + TestNetwork.Net + _ip + "\"/>";
        }
    }

    /// <summary>
    /// The program's inventory and its reception and discovery threads as the window starts
    /// them, on the tests' network. The threads live as long as the test process, as they live
    /// as long as the program; at the end they are locked and left without interface.
    /// </summary>
    public sealed class ProgramRun : IDisposable
    {
        public ProgramRun()
        {
            Mib.Reset();
            SoftPlug.Segments.InitNoSegment();
            SoftPlug.Segments.InitDefaultSegment(null, null);
            SoftPlug.NetPlugs.InitLocalPseudoNetPlug();
            SoftPlug.Config.LanIf = TestNetwork.Here;
            NetIf.InitNetIf();
            MainForm.StartScruts();
        }

        public static NetPlug Plug(string _mac)
        {
            return SoftPlug.NetPlugs.GetNetPlugByKey(_mac);
        }

        public static Station Sta(string _mac)
        {
            return SoftPlug.Stations.GetStationByMacAddr(System.Net.NetworkInformation.PhysicalAddress.Parse(_mac).GetAddressBytes());
        }

        public void Dispose()
        {
            Quiet();
        }

        /// <summary>Locks the program's threads and leaves them without interface.</summary>
        public static void Quiet()
        {
            ScrutSend.Locked = true;
            ScrutRecvIp.Locked = true;
            ScrutIp2Host.Locked = true;
            SoftPlug.Config.LanIf = "-";
            try
            {
                NetIf.InitNetIf();
            }
            catch
            {
            }
        }
    }
}
