/*
 * Runs as a background loop that fills in station host names by reverse DNS, one station per pass.
 * While Locked is true it idles in 500 ms steps. Once Locked is cleared, each pass takes the first
 * station in SoftPlug.Stations that has a dynamic address other than IPAddress.Any and no host
 * name yet. It stores the lookup result, or the address text if the lookup fails, then sleeps for
 * one second.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using SelroNor;
using SoftPlugMib;
using System.Diagnostics; 

namespace SoftPlugScrut
{ 

    /// <summary>
    /// Thread de scrutation des traductions d'adresses IP des stations en hostnames
    /// </summary>
    public class ScrutIp2Host
    { 

        /// <summary>
        /// Other code clears this to start the lookups; the thread reads it on every pass, so
        /// setting it back to true pauses the work.
        /// </summary>
        public static bool Locked = true;      // true tant que pas initialisé

        public static void ScrutIp2HostThread()
        {
            SoftPlugLogger.Info("Début de la scrutation des traductions d'adresses IP en Hostnames");
            while (Thread.CurrentThread.IsAlive)
            { 

                if (Locked == true)
                {
                    Thread.Sleep(500);
                }
                else
                {
                    try
                    {

                        foreach (Station station in SoftPlug.Stations)
                        {
                            if ((station.StaIpAddrDyn != null) 
                                && (station.StaHostname == null) 
                                && (!station.StaIpAddrDyn.Equals(IPAddress.Any)))
                            {
                                IPHostEntry hostaddr = null;
                                try
                                {
                                    hostaddr = Dns.GetHostEntry(station.StaIpAddrDyn);
                                    station.StaHostname = hostaddr.HostName;
                                }
                                catch
                                {
                                    // On a failed lookup the address stands for the host name, so
                                    // the next pass goes on to the next station.
                                    station.StaHostname = station.StaIpAddrDyn.ToString();
                                }
                                Debug.WriteLine("ScrutIp2Hostname ip=" + station.StaIpAddrDyn.ToString() + " Host="+station.StaHostname);
                                // Stopping after one lookup limits each pass to a single DNS
                                // query; with five unnamed stations, all are named after about
                                // five passes, roughly five seconds plus the lookup time.
                                break;
                            }
                        } 
                        Thread.Sleep(1000);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
