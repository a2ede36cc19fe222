/*
 * Reads the embedded Firmware.xml description at construction and serves the firmware images it
 * names. The constructor fills the adapter type, the target version, three resource file names and
 * the header flag, and throws if any required element is missing. The Load methods then read each
 * named file from the assembly's embedded resources into a fresh buffer, relying on the names the
 * constructor set.
 */
using System;
using System.Xml;
using System.Reflection;

namespace FirmwareTurbo1_8
{
	 public class FirmwareTurbo1_8
	 {
		  // Internal representation.
		  public string AdapterTypeStr;
		  public string FirmwareVersionStr;

		  // filenames
		  private string ConfigBlockFileStr;
		  private string SoftLoaderFileStr;
		  private string MACFirmwareFileStr;

		  // builds headers or not
		  public bool bMustBuildHeaders;

		  public FirmwareTurbo1_8()
		  {
				#region load file
				XmlDocument myFirmwareDefs = new XmlDocument();
				// With no resolver, loading the document cannot pull in external entities or DTDs.
				myFirmwareDefs.XmlResolver = null;

				try
				{
					 System.IO.Stream data = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FirmwareTurbo1_8.Resources.Firmware.xml");
					 if (data == null)
						  throw new System.Exception("Firmware.xml non incorporé aux ressources");

					 myFirmwareDefs.Load(data);

					 XmlElement docRoot = myFirmwareDefs.DocumentElement;
					 XmlNode description = docRoot.SelectSingleNode("Description");
					 XmlNode resources = docRoot.SelectSingleNode("Resources");

					 // Each missing element raises XmlException, which the catch below logs before
					 // rethrowing.
					 if (description == null || resources == null)
						  throw new System.Xml.XmlException("Firmware.xml");

					 // Traitement de la section "Description"
					 XmlNode adaptType = description.SelectSingleNode("AdapterType");
					 XmlNode FWversion = description.SelectSingleNode("FirmwareVersion");

					 if (adaptType == null || FWversion == null)
						  throw new System.Xml.XmlException("Firmware.xml");

					 AdapterTypeStr = adaptType.InnerText;
					 FirmwareVersionStr = FWversion.InnerText;

					 // Traitement des Resources :
					 XmlNode cbf = resources.SelectSingleNode("ConfigBlockFile");
					 XmlNode sfl = resources.SelectSingleNode("SoftLoaderImgFile");
					 XmlNode maf = resources.SelectSingleNode("MACFirmwareImgFile");
					 XmlNode bmh = resources.SelectSingleNode("MustBuildHeaders");

					 if (cbf == null || sfl == null || maf == null || bmh == null)
						  throw new System.Xml.XmlException("Firmware.xml");

					 ConfigBlockFileStr = cbf.InnerText;
					 SoftLoaderFileStr = sfl.InnerText;
					 MACFirmwareFileStr = maf.InnerText;
					 // XmlConvert accepts only "true", "false", "1" or "0", after trimming
					 // whitespace; anything else throws FormatException.
					 bMustBuildHeaders = XmlConvert.ToBoolean(bmh.InnerText);
				}
				catch (Exception exc)
				{
					 SelroNor.SoftPlugLogger.Info("FirmwareTurbo1_8 : ", exc);
					 throw;
				}

				SelroNor.SoftPlugLogger.Info("FirmwareTurbo1_8: config=" + ConfigBlockFileStr + " softLoader=" + SoftLoaderFileStr + " MacFirware=" + MACFirmwareFileStr);
				#endregion
		  }

		  /// <summary>
		  /// Each Load method replaces the caller's array and returns the byte count read, using a
		  /// file name set by the constructor.
		  /// </summary>
		  public int LoadConfigBlock(ref byte[] configBlock)
		  {
				return LoadResFile(ref configBlock, ConfigBlockFileStr);
		  }

		  public int LoadSFLDBlock(ref byte[] SFLD)
		  {
				return LoadResFile(ref SFLD, SoftLoaderFileStr);
		  }

		  public int LoadMACBlock(ref byte[] MAC)
		  {
				return LoadResFile(ref MAC, MACFirmwareFileStr);
		  }

		  /// <summary>
		  /// Reads a named embedded resource into a new buffer and returns the number of bytes
		  /// read. Owner names the namespace whose Resources folder holds it.
		  /// </summary>
		  internal static int LoadResFile(ref byte[] FileBuffer, string ResName, string Owner = "FirmwareTurbo1_8")
		  {
				int iLoaded = 0;

				try
				{
					 // The resource name is Owner + ".Resources." + ResName, so ResName must match
					 // the embedded file name exactly as written in Firmware.xml.
					 System.IO.Stream myStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(Owner + ".Resources." + ResName);
					 if (myStream == null)
						  throw new System.ArgumentException("Unknown Resource");

					 // The buffer is sized to the whole stream and filled by a single Read; the
					 // method returns the count that Read reported.
					 FileBuffer = new byte[(int)myStream.Length];

					 iLoaded = myStream.Read(FileBuffer, 0, (int)myStream.Length);
				}
				catch (Exception exc)
				{
					 // Any failure, including the unknown-resource case, is rethrown with the
					 // owner and resource name in the message and the original exception as the
					 // inner exception.
					 throw new System.Exception(Owner + ".LoadResFile( " + ResName + ") : " + exc.Message, exc);
				}

				return iLoaded;
		  }
	 }
}
