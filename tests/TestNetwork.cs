using System;
using System.Diagnostics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The tests' own network: a namespace holding the far end of a veth pair, the near end
    /// here with an IPv4 address, so that the program never touches this machine's interfaces.
    /// </summary>
    public sealed class TestNetwork : IDisposable
    {
        // LORROTEST_ID (a digit, default 0) lets test runs of several checkouts share a machine.
        static readonly string Id = Environment.GetEnvironmentVariable("LORROTEST_ID") ?? "0";
        public static readonly string Ns = "lorrotest" + Id;
        public static readonly string Here = "lrt" + Id + "a";
        public static readonly string There = "lrt" + Id + "b";
        public static readonly string Net = "198.51." + (100 + int.Parse(Id)) + ".";
        public static readonly string HereIp = Net + "1";
        public static readonly string ThereIp = Net + "2";

        public TestNetwork()
        {
            Remove();
            Sh("ip netns add " + Ns + " && ip link add " + Here + " type veth peer name " + There + " netns " + Ns +
               " && ip addr add " + HereIp + "/24 dev " + Here + " && ip link set " + Here + " up" +
               " && ip netns exec " + Ns + " sh -c 'ip addr add " + ThereIp + "/24 dev " + There +
               "; ip link set " + There + " up; ip link set lo up'");
        }

        public void Dispose()
        {
            Remove();
        }

        static void Remove()
        {
            Sh("ip link del " + Here + " 2>/dev/null; ip netns del " + Ns + " 2>/dev/null; true");
        }

        /// <summary>Runs a shell command here and returns its output; throws when it fails.</summary>
        public static string Sh(string _cmd)
        {
            Process p = Start("/bin/sh", "-c \"" + _cmd.Replace("\"", "\\\"") + "\"");
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0)
                throw new Exception(_cmd + " : " + p.StandardError.ReadToEnd());
            return output;
        }

        /// <summary>Starts a program in the namespace, its output readable line by line.</summary>
        public static Process StartThere(string _program, string _args)
        {
            return Start("ip", "netns exec " + Ns + " " + _program + " " + _args);
        }

        static Process Start(string _file, string _args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(_file, _args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            return Process.Start(psi);
        }
    }

    [CollectionDefinition("net")]
    public class NetCollection : ICollectionFixture<TestNetwork>
    {
    }
}
