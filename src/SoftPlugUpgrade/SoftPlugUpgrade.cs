/*
 * Downloads an XML update manifest from UpdateInfoUrl and scans its child entries for ones
 * matching the configured language. It records in static fields whether a strictly newer SoftPlug
 * build or a different Firmware85M version is offered, with its download URL and message. Callers
 * must set UpdateInfoUrl, and SoftPlugVersion before any SoftPlug entry is reached. Result fields
 * are only written when an entry qualifies, so values from an earlier call stay in place
 * otherwise, and a later qualifying entry overwrites an earlier one.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;

namespace SoftPlugUpgrade
{
    /// <summary>
    /// Holds no instance state: the constructor does nothing and CheckUpgrade reads and writes only
    /// the static fields, so every instance shares one result.
    /// </summary>
    public class SoftPlugUpgrade
    {
        // Global pourrait aller dans un autre fichier pour simplifier ...
        public static string UpdateInfoUrl = null;

        /// <summary>
        /// Compared against each SoftPlug entry and formatted with ToString for logging; it must be
        /// non-null before a SoftPlug entry is reached, or the resulting exception is logged and
        /// rethrown.
        /// </summary>
        public static System.Version SoftPlugVersion = null;
        /// <summary>
        /// Set only when a strictly newer matching SoftPlug entry supplies both url and msg; reset
        /// to null if either is missing.
        /// </summary>
        public static System.Version SoftPlugNewVersion = null;
        public static string SoftPlugUrl = null;
        public static string SoftPlugMsg = null;

        public static string Firmware85MVersion = null;
        /// <summary>
        /// Holds the raw "num" text of a Firmware85M entry that differs from the running firmware
        /// string, not a parsed version.
        /// </summary>
        public static string Firmware85MNewVersion = null;
        public static string Firmware85MUrl = null;
        public static string Firmware85MMsg = null;

        public static string Firmware200MVersion = null;
        public static string Firmware200MNewVersion = null;
        public static string Firmware200MUrl = null;
        public static string Firmware200MMsg = null;

        public SoftPlugUpgrade()
        {
        }

        /// <summary>
        /// Throws when the URL is null, lets load errors propagate, and logs then rethrows errors
        /// raised while walking the document; malformed individual entries are skipped rather than
        /// fatal.
        /// </summary>
        public void CheckUpgrade()
        {
            XmlDocument doc = new XmlDocument();
            if (UpdateInfoUrl == null)
            {
                SelroNor.SoftPlugLogger.Info("CheckUpgrade : UpdateInfoUrl=null");
				throw new ArgumentNullException("UpdateInfoUrl");
            }
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // Ignoring the DTD lets a manifest that carries a DOCTYPE load; the default
                // Prohibit setting would throw on it.
                settings.DtdProcessing = DtdProcessing.Ignore;
                using (XmlReader reader = XmlReader.Create(UpdateInfoUrl, settings))
                {
                    doc.Load(reader);
                }
            }
            catch
            {
                throw;
            }
            Debug.WriteLine("CheckUpgrade: debut decodage de l'URL");
            try
            {
                XmlElement root = doc.DocumentElement;
                // The root name check is case-sensitive and exact.
                if (!root.Name.Equals("updateinfo"))
                {
                    throw new System.FormatException("No updateinfo node in " + UpdateInfoUrl);
                }
                foreach (XmlNode softwareNode in root.ChildNodes)
                {
                	string softName=null,lang=null;
   	                try
   	                {
   	                    // A missing attribute yields a null from the indexer, and text or comment
   	                    // nodes have no attribute collection, so either case throws here and the
   	                    // entry is skipped.
   	                    softName = softwareNode.Attributes["name"].Value;
   	                    lang = softwareNode.Attributes["language"].Value;
                	}
               		catch
                	{
                    	continue;
                	}
					Debug.WriteLine("name="+softName+" lang="+lang);
					if( (softName==null)|| (lang==null) )
						continue;
					// Entries tagged 1036 apply only to a French configuration; any other code
					// applies to every non-French configuration.
					if(lang == "1036")
					{
						if(SoftPlugMib.SoftPlug.Config.Language != SoftPlugMib.SoftPlugLanguage.Francais)
							continue;
					} else
					{
						if(SoftPlugMib.SoftPlug.Config.Language == SoftPlugMib.SoftPlugLanguage.Francais)
							continue;
					}
					
                    if(softName.Equals("SoftPlug"))
                    {
	                	string os=null,company=null;
	   	                try
	   	                {
	   	                    os = softwareNode.Attributes["os"].Value;
	   	                    company = softwareNode.Attributes["company"].Value;
	                	}
	               		catch
	                	{
	                    	continue;
	                	}
						Debug.WriteLine("os="+os+" company="+company);
						// Both os and company must match their literals exactly, case included.
						if((os==null) || !os.Equals("Windows"))
							continue;
						if((company==null) || !company.Equals("MILATEC"))
							continue;

	                    XmlNode versionNode = softwareNode.SelectSingleNode("version");
	                    
	                    // Missing or unparsable parts stay 0; Int16.Parse also rejects values
	                    // outside -32768..32767, which leave 0 too.
	                    int newVersionMajor = 0;
	                    int newVersionMinor = 0;
	                    int newVersionBuild = 0;
	                    int newVersionRevision = 0;
	                    try// Dangereux si on mettait un clé inexistantes
						{
							newVersionMajor = Int16.Parse( versionNode.Attributes["maj"].Value );
						} catch {}
	                    try// Dangereux si on mettait un clé inexistantes
						{
							newVersionMinor = Int16.Parse( versionNode.Attributes["min"].Value );
						} catch {}
	                    try// Dangereux si on mettait un clé inexistantes
						{
							newVersionBuild = Int16.Parse( versionNode.Attributes["build"].Value );
						} catch {}
						try // Dangereux si on mettait un clé inexistantes
						{
	                    	newVersionRevision = Int16.Parse( versionNode.Attributes["rev"].Value );
						} catch {}
						Debug.WriteLine("Name=" + softName + " Company=" + company + " Language=" + lang + " AppliVersion=" + SoftPlugVersion.ToString() + " UpgradeVersion=" + newVersionMajor + "." + newVersionMinor + "." + newVersionBuild + "." + newVersionRevision );
	                    if((newVersionMajor<SoftPlugVersion.Major) ||
	                       ((newVersionMajor==SoftPlugVersion.Major) &&
	                        ((newVersionMinor<SoftPlugVersion.Minor) ||
	                         ((newVersionMinor==SoftPlugVersion.Minor) && ((newVersionBuild<SoftPlugVersion.Build) ||
	                          ((newVersionBuild==SoftPlugVersion.Build) && (newVersionRevision<=Math.Max(SoftPlugVersion.Revision, 0))))))))
	                    	continue;	// déjà à jour
	                    try
	                    {
	                        // SelectSingleNode returns null for an absent child, so InnerText
	                        // throws and the catch clears the partially written fields.
	                        XmlNode urlNode = softwareNode.SelectSingleNode("url");
	                        XmlNode msgNode = softwareNode.SelectSingleNode("msg");
	                        SoftPlugUrl = urlNode.InnerText;
	                        SoftPlugMsg = msgNode.InnerText;

							if(newVersionRevision>0)
	                        	SoftPlugNewVersion = new Version(newVersionMajor, newVersionMinor, newVersionBuild, newVersionRevision);
							else if(newVersionBuild>0)
	                        	SoftPlugNewVersion = new Version(newVersionMajor, newVersionMinor, newVersionBuild);
	                        else
	                        	SoftPlugNewVersion = new Version(newVersionMajor, newVersionMinor);
							SelroNor.SoftPlugLogger.Info("CheckUpgrade : Name=" + softName + " Company=" + company + " Language=" + lang + " AppliVersion=" + SoftPlugVersion.ToString() + " UpgradeVersion=" + newVersionMajor + "." + newVersionMinor + "." + newVersionBuild + "." + newVersionRevision );

	                    }
	                    catch
	                    {
	                        // Clearing here also discards a result stored by an earlier qualifying
	                        // entry in this same call.
	                        SoftPlugUrl = null;
	                        SoftPlugMsg = null;
	                        SoftPlugNewVersion = null;
	                        continue;
	                    }
                    }
                    else if(softName.Equals("Firmware85M"))
                    {
                        string version = null;
                        try 
                        {
                            // Firmware entries skip the os and company checks and read their
                            // version from a "num" child.
                            XmlNode versionNode = softwareNode.SelectSingleNode("num");
                        	version = versionNode.InnerText;
                        }
                        catch
                        {
                        	continue;
                        }
                        // Any textual difference counts as an upgrade, older included; a null
                        // current firmware string means every Firmware85M entry is offered.
                        if( (FirmwareTurbo.FirmwareTurbo.FirmwareVersionStr != null) && FirmwareTurbo.FirmwareTurbo.FirmwareVersionStr.Equals(version) )
                        	continue;
                        try
                        {
                            XmlNode urlNode = softwareNode.SelectSingleNode("url");
                            XmlNode msgNode = softwareNode.SelectSingleNode("msg");
                            Firmware85MUrl = urlNode.InnerText;
                            Firmware85MMsg = msgNode.InnerText;
                            Firmware85MNewVersion = version;
                        }
                        catch
                        {
                            Firmware85MUrl = null;
                            Firmware85MMsg = null;
                            Firmware85MNewVersion = null;
                            continue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The manifest URL is logged before the bare throw, which keeps the original stack
                // trace.
                SelroNor.SoftPlugLogger.Info("SoftPlugCheckUpgrade(" + UpdateInfoUrl + ") : ", ex);
                throw;
            }
        }
    }
}
