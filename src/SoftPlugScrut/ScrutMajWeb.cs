using System.Net.NetworkInformation;
using System.Threading;
using SelroNor;
using SoftPlugMib;

namespace SoftPlugScrut
{
    /// <summary>
    /// Thread de scrutation toutes les heures pour lancer éventuellement une maj
    /// </summary>
    public class ScrutMajWeb
    {
        /// <summary>
        /// Stays true until set from outside; until then the loop only polls every half second.
        /// </summary>
        public static bool Locked = true;      // true tant que pas initialisé
        

        public static void ScrutMajWebThread()
        {
            SoftPlugLogger.Info("Début de la scrutation des Maj par le Web");

            // A single upgrade object is reused for all checks.
            SoftPlugUpgrade.SoftPlugUpgrade _upgrade = new SoftPlugUpgrade.SoftPlugUpgrade();

            while (Thread.CurrentThread.IsAlive)
            {

                if (Locked == true)
                {
                    Thread.Sleep(500);
                }
                else
                {
                    // vérifie la config
                    if (SoftPlug.Config.WebSearch == true)
                    {
                        try
                        {

                            // Errors are swallowed so a failed check never ends the thread; it is
                            // retried an hour later.
                            _upgrade.CheckUpgrade();
                        }
                        catch 
                        {   
                             
                        }
                    }
                    // 3,600,000 ms = 1 hour. The wait runs even when WebSearch is off, so turning
                    // it on takes effect within an hour at most.
                    Thread.Sleep(3600000);      // vérifie toutes les heures      
                }
            }
        }
    }
}
