using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Xml;

using SelroNor;
using TeldeRelAV;

namespace FirmwareAV
{
	 /// <summary>
	 /// Loads the embedded HomePlug AV firmware (its description and its image) and writes it to
	 /// an AV adapter with the vendor messages of HomePlugAVPacket.
	 /// </summary>
	 public class FirmwareAV
	 {
		  #region members

		  public string AdapterTypeStr;
		  public string FirmwareVersionStr;

		  // filename
		  private string MACFirmwareFileStr;

		  /// <summary>
		  /// Receives a string-table key and a progress value (0 to 100) during an upgrade.
		  /// </summary>
		  public delegate void delegateFirmwareUpgradeVersIhmShowProgress(string _s, int _p);
		  static delegateFirmwareUpgradeVersIhmShowProgress dIhmShowProgress = null;

		  #endregion

		  public FirmwareAV()
		  {
				#region load file
				XmlDocument myFirmwareDefs = new XmlDocument();
				// A null resolver stops the parser loading external resources such as a DTD.
				myFirmwareDefs.XmlResolver = null;

				try
				{
					 System.IO.Stream data = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FirmwareAV.Resources.FirmwareAV.xml");
					 if (data == null)
						  throw new System.Exception("FirmwareAV.xml non incorporé aux ressources");

					 myFirmwareDefs.Load(data);

					 XmlElement docRoot = myFirmwareDefs.DocumentElement;
					 XmlNode adaptType = docRoot.SelectSingleNode("Description/AdapterType");
					 XmlNode FWversion = docRoot.SelectSingleNode("Description/FirmwareVersion");
					 XmlNode maf = docRoot.SelectSingleNode("Resources/MACFirmwareImgFile");

					 // Missing elements throw, so a built object always has every field set.
					 if (adaptType == null || FWversion == null || maf == null)
						  throw new System.Xml.XmlException("FirmwareAV.xml");

					 AdapterTypeStr = adaptType.InnerText;
					 FirmwareVersionStr = FWversion.InnerText;
					 MACFirmwareFileStr = maf.InnerText;
				}
				catch (Exception exc)
				{
					 SoftPlugLogger.Info("FirmwareAV : ", exc);
					 throw;
				}

				SoftPlugLogger.Info("FirmwareAV: version=" + FirmwareVersionStr + " MacFirmware=" + MACFirmwareFileStr);
				#endregion
		  }

		  /// <summary>
		  /// Only one progress callback is kept: a new call replaces the previous delegate.
		  /// </summary>
		  public static void AddDelegateIhmShowProgress(delegateFirmwareUpgradeVersIhmShowProgress _d)
		  {
				dIhmShowProgress = _d;
		  }

		  private static void ShowProgress(string _s, int _p)
		  {
				if (dIhmShowProgress != null)
					 dIhmShowProgress(_s, _p);
		  }

		  /// <summary>
		  /// Writes the embedded image into the adapter's NVM block by block, commits it, restarts
		  /// the adapter and waits for it to report the embedded version. Every confirmation is
		  /// decoded by the reception thread into HomePlugAVPacket. Any failure is logged and thrown.
		  /// </summary>
		  public void Upgrader(SoftPlugMib.NetPlug _netPlug)
		  {
				PhysicalAddress mac = _netPlug.NetPlugMacAddress;
				try
				{
					 byte[] image = null;
					 int imageLen = FirmwareTurbo1_8.FirmwareTurbo1_8.LoadResFile(ref image, MACFirmwareFileStr, "FirmwareAV");
					 SoftPlugLogger.Info("FirmwareAV.Upgrader NetPlug=" + _netPlug + " imageLen=" + imageLen);
					 HomePlugAVPacket.upgradeMacAddr = mac;

					 // the image must fit in the adapter's NVM
					 ShowProgress("NetPlug.Upgrader.AV.Nvm", 0);
					 HomePlugAVPacket.lastConfirmMMTYPE = 0;
					 if (!HomePlugAVPacket.SendGetNvmParameters(mac) || !Attendre(HomePlugAV_MMTYPE.GetNvmParameters, 3000))
						  throw new Exception("GetNvmParameters");
					 if (HomePlugAVPacket.lastNvmSize < imageLen)
						  throw new Exception("GetNvmParameters NVM=" + HomePlugAVPacket.lastNvmSize + " < image=" + imageLen);

					 // image, block by block, each one confirmed at its offset
					 for (int offset = 0; offset < imageLen; offset += HomePlugAVPacket.UpgradeFields.BLOCK_LEN)
					 {
						  int len = Math.Min(HomePlugAVPacket.UpgradeFields.BLOCK_LEN, imageLen - offset);
						  HomePlugAVPacket.lastConfirmMMTYPE = 0;
						  if (!HomePlugAVPacket.SendWriteModuleData(mac, HomePlugAVPacket.UpgradeFields.MODULE_MAC, image, offset, len)
								|| !Attendre(HomePlugAV_MMTYPE.WriteModuleData, 3000) || HomePlugAVPacket.lastConfirmOffset != offset)
								throw new Exception("WriteModuleData offset=" + offset);
						  ShowProgress("NetPlug.Upgrader.AV.Ecriture", 5 + 80 * (offset + len) / imageLen);
					 }

					 // commit to the NVM
					 ShowProgress("NetPlug.Upgrader.AV.Enregistrement", 85);
					 HomePlugAVPacket.lastConfirmMMTYPE = 0;
					 if (!HomePlugAVPacket.SendCommitModules(mac, HomePlugAVPacket.UpgradeFields.MODULE_MAC) || !Attendre(HomePlugAV_MMTYPE.CommitModules, 10000))
						  throw new Exception("CommitModules");

					 // restart, then wait (20 s at most) for the adapter to report the new version
					 ShowProgress("NetPlug.Upgrader.AV.Redemarrage", 90);
					 HomePlugAVPacket.lastConfirmMMTYPE = 0;
					 if (!HomePlugAVPacket.SendResetDevice(mac) || !Attendre(HomePlugAV_MMTYPE.ResetDevice, 3000))
						  throw new Exception("ResetDevice");
					 HomePlugAVPacket.lastDeviceVersion = null;
					 for (int i = 0; i < 20 && CompareVersions(HomePlugAVPacket.lastDeviceVersion) != '='; i++)
					 {
						  HomePlugAVPacket.SendGetDeviceVersion(mac);
						  Thread.Sleep(1000);
					 }
					 if (CompareVersions(HomePlugAVPacket.lastDeviceVersion) != '=')
						  throw new Exception("GetDeviceVersion version=" + HomePlugAVPacket.lastDeviceVersion);

					 ShowProgress("NetPlug.Upgrader.AV.Termine", 100);
					 SoftPlugLogger.Info("FirmwareAVUpgrader NetPlug=" + _netPlug + " : OK");
				}
				catch (Exception exc)
				{
					 SoftPlugLogger.Info("FirmwareAVUpgrader NetPlug=" + _netPlug + " : Erreur", exc);
					 throw;
				}
				finally
				{
					 HomePlugAVPacket.upgradeMacAddr = null;
				}
		  }

		  /// <summary>
		  /// Waits (_ms at most) for the confirmation of _request; true when it came with status 0.
		  /// </summary>
		  private static bool Attendre(HomePlugAV_MMTYPE _request, int _ms)
		  {
				for (int wait = 0; wait < _ms; wait += 10)
				{
					 if (HomePlugAVPacket.lastConfirmMMTYPE == (int)_request + HomePlugAVFields.MMTYPE_CNF)
						  return HomePlugAVPacket.lastConfirmStatus == 0;
					 Thread.Sleep(10);
				}
				return false;
		  }

		  /// <summary>
		  /// Returns '&lt;', '&gt;' or '=' for the adapter version against the embedded firmware
		  /// version, comparing the four fields after "MAC-" in order, or 'x' for null, another
		  /// adapter type or a version that cannot be read.
		  /// </summary>
		  public char CompareVersions(string VerString)
		  {
				try
				{
					 if (VerString == null || VerString.IndexOf(AdapterTypeStr) == -1)
						  return 'x';

					 int[] VerNums = FirmwareTurbo.FirmwareTurbo.ExtractVerNums(VerString.Substring(VerString.IndexOf("MAC-")));
					 int[] ReqVers = FirmwareTurbo.FirmwareTurbo.ExtractVerNums(FirmwareVersionStr.Substring(FirmwareVersionStr.IndexOf("MAC-")));

					 return FirmwareTurbo.FirmwareTurbo.CompareVerNums(VerNums, ReqVers);
				}
				catch (Exception)
				{
					 return 'x';
				}
		  }
	 }
}
