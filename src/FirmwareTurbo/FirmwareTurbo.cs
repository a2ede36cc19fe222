/*
 * Drives firmware upgrades and device discovery for network adapters. A FirmwareTurbo instance
 * wraps a FirmwareTurbo1_8 object, whose embedded Firmware.xml supplies the target version, the
 * adapter type, the image file names and the header flag. The constructor copies that version into
 * a static field that all instances share. Upgrader loads the three images and passes them, with
 * the NetPlug, to one of two upgrade routines; it logs and rethrows any failure. ScanNetPlugs asks
 * the native leaplc library for attached devices and logs each one's MAC, its version and the
 * CompareVersions result against the embedded version. MACAddress converts between six raw bytes
 * and colon-separated hex text.
 */
using System;
using System.Runtime.InteropServices;

namespace FirmwareTurbo
{
	 public class FirmwareTurbo
	 {
		  #region members

		  /// <summary>
		  /// Created by the constructor; the other members read their version string, adapter type,
		  /// header flag and image loaders from it.
		  /// </summary>
		  private FirmwareTurbo1_8.FirmwareTurbo1_8 firmwareTurbo1_8 = null;
		  /// <summary>
		  /// Static, so each new FirmwareTurbo overwrites the value for every instance.
		  /// </summary>
		  public static string FirmwareVersionStr;

		  #endregion

		  public FirmwareTurbo()
		  {
				// If FirmwareTurbo1_8 cannot read its embedded definitions, its exception
				// propagates unchanged and FirmwareVersionStr keeps its previous value.
				try
				{
					 firmwareTurbo1_8 = new FirmwareTurbo1_8.FirmwareTurbo1_8();
				}
				catch
				{
					 throw;
				}
				FirmwareVersionStr = firmwareTurbo1_8.FirmwareVersionStr;
		  }

		  /// <summary>
		  /// Loads the config, soft-loader and MAC images from embedded resources and hands them,
		  /// with their lengths and the header flag, to an upgrade routine for _netPlug. A
		  /// non-success result is logged and turned into an exception; the outer catch then logs
		  /// it again with the exception attached and rethrows it.
		  /// </summary>
		  public void Upgrader(SoftPlugMib.NetPlug _netPlug)
		  {
				byte[] MACFirmwareImg = null;
				byte[] SFLD = null;
				byte[] configBlock = null;

				int configBlockLen = 0;
				int SFLDLen = 0;
				int MACFirmwareImgLen = 0;

				bool bUseLeapLC = false;

				try
				{
					 // The buffers start null, so the three loads run on each call, and each one
					 // replaces its buffer with a new array sized to the resource.
					 if (MACFirmwareImg == null || SFLD == null || configBlock == null)
					 {
						  configBlockLen = firmwareTurbo1_8.LoadConfigBlock(ref configBlock);
						  SFLDLen = firmwareTurbo1_8.LoadSFLDBlock(ref SFLD);
						  MACFirmwareImgLen = firmwareTurbo1_8.LoadMACBlock(ref MACFirmwareImg);

						  SelroNor.SoftPlugLogger.Info("FirmwareTurbo1_8.Upgrader configBlockLen=" + configBlockLen + " SFLDLen=" + SFLDLen + " MACLen=" + MACFirmwareImgLen);
					 }

					 // bUseLeapLC is set false above, so the HomePlugPacket branch runs; the
					 // leaplc branch addresses the adapter by its raw MAC bytes instead.
					 if (bUseLeapLC)
					 {
						  int iResult = leaplc.iUpdate5500Firmware
								(
								_netPlug.NetPlugMacAddress.GetAddressBytes(), SFLD, SFLDLen, MACFirmwareImg, MACFirmwareImgLen,
								configBlock, configBlockLen, firmwareTurbo1_8.bMustBuildHeaders
								);

						  // The native call reports success as 0; any other value goes into the
						  // exception message.
						  if (iResult == 0)
						  {
								SelroNor.SoftPlugLogger.Info("FirmwareTurboUpgrader NetPlug=" + _netPlug + " : OK");
						  }
						  else
						  {
								SelroNor.SoftPlugLogger.Info("FirmwareTurboUpgrader NetPlug=" + _netPlug + " : Erreur");
								throw new System.Exception("iUpdate5500Firmware iResult=" + iResult.ToString());
						  }
					 }
					 else
					 {
						  TeldeRel.HomePlugPacket.UpgradeError iResult = TeldeRel.HomePlugPacket.UpgradeFirmware
								(_netPlug, SFLD, SFLDLen, MACFirmwareImg, MACFirmwareImgLen, configBlock, configBlockLen, firmwareTurbo1_8.bMustBuildHeaders);

						  // Only UpgradeError.OK counts as success; the enum name reaches the
						  // exception text through ToString.
						  if (iResult == TeldeRel.HomePlugPacket.UpgradeError.OK)
						  {
								SelroNor.SoftPlugLogger.Info("FirmwareTurboUpgrader NetPlug=" + _netPlug + " : OK");
						  }
						  else
						  {
								SelroNor.SoftPlugLogger.Info("FirmwareTurboUpgrader NetPlug=" + _netPlug + " : Erreur");
								throw new System.Exception("HomePlugPacket.UpgradeFirmware iResult=" + iResult.ToString());
						  }
					 }
				}
				catch (System.Exception exc)
				{
					 SelroNor.SoftPlugLogger.Info("FirmwareTurboUpgrader NetPlug=" + _netPlug + " : Erreur", exc);
					 throw;
				}
		  }

		  /// <summary>
		  /// Logs every detected device with its comparison to the embedded version and returns
		  /// nothing, so the results appear only in the log. A nonzero detection result throws.
		  /// </summary>
		  public void ScanNetPlugs()
		  {
				#region Native code version

				const int MAX_DEVICES = 32;

				// Passed in as the capacity of the three arrays; the native call writes back the
				// count that the loop below walks.
				int nbDevices = MAX_DEVICES;

				int[] tAdapters = new int[MAX_DEVICES];	// Virtual adapter table entries.
				// Six bytes per device, packed back to back, so device i occupies bytes 6*i
				// through 6*i+5.
				byte[] tMACAddresses = new byte[6 * MAX_DEVICES]; // Primary MAC addresses
				// Pointers to native ANSI strings, released by iFreeDetectDevicesStrings after
				// PtrToStringAnsi has copied each one into a managed string.
				IntPtr[] tStrVer = new IntPtr[MAX_DEVICES];			 // FilterVersion comment strings

				int iResult = leaplc.iDetectDevices(ref nbDevices, tMACAddresses, tAdapters, tStrVer);

				SelroNor.SoftPlugLogger.Info("FirmwareTurbo: ScanNetPlugs -> iResult=" + iResult.ToString());

				if (iResult == 0)
				{
					 for (int i = 0; i < nbDevices; i++)
					 {
						  try
						  {
								MACAddress myMACAddress = new MACAddress();
								// The macaddress getter returns the internal array, so copying
								// into it fills myMACAddress directly.
								Array.Copy(tMACAddresses, i * 6, myMACAddress.macaddress, 0, 6);
								string strVer = Marshal.PtrToStringAnsi(tStrVer[i]);
								// CompareVersions can raise FormatException from Convert.ToInt32
								// when a version field is not decimal. That exception is not an
								// ArgumentException, so it escapes CompareVersions, reaches the
								// catch below, and only this device's log line is lost.
								SelroNor.SoftPlugLogger.Info("FirmwareTurbo" + " Mac=" + (string)myMACAddress + " Vers=" + strVer + "tAdapt=" + tAdapters[i] + " cmp=" + CompareVersions(strVer));
						  }
						  catch (System.FormatException fEx)
						  {
								SelroNor.SoftPlugLogger.Info(fEx.Message);
						  };
					 }
				}
				else
				{
					 throw new System.Exception("FirmwareTurbo: iDetectDevices -> iResult=" + iResult.ToString());
				}

				leaplc.iFreeDetectDevicesStrings(nbDevices, tStrVer);

				#endregion
		  }

		  /// <summary>
		  /// Drops everything up to and including the first '-', splits the rest on '-', and parses
		  /// the first four parts as decimal; extra parts are ignored. "MAC-1-2-3-4" gives {1, 2,
		  /// 3, 4}, but "1-2-3-4" keeps only "2-3-4" and throws ArgumentException. A non-numeric
		  /// part throws FormatException.
		  /// </summary>
		  internal static int[] ExtractVerNums(string strVer)
		  {
				string[] verListe;

				char[] cSeparateur = { '-' };

				string strVerNumber = strVer.Substring(strVer.IndexOf('-') + 1);

				verListe = strVerNumber.Split(cSeparateur);

				if (verListe.Length < 4)
					 throw new ArgumentException("Unknown version format");

				int[] nums = new int[4];

				for (int i = 0; i < 4; i++)
				{
					 nums[i] = Convert.ToInt32(verListe[i], 10);
				}

				return nums;
		  }

		  /// <summary>
		  /// Compares the version fields in order; the first unequal one decides.
		  /// </summary>
		  internal static char CompareVerNums(int[] VerNums, int[] ReqVers)
		  {
				// Both arrays need at least four entries. For {1, 2, 9, 9} against {1, 3, 0, 0},
				// index 1 decides and the result is '<'; '=' comes only when all four fields
				// match.
				for (int i = 0; i < 4; i++)
				{
					 if (VerNums[i] < ReqVers[i])
						  return '<';

					 if (VerNums[i] > ReqVers[i])
						  return '>';
				}

				return '=';
		  }

		  /// <summary>
		  /// Returns 'x' when the string is null, lacks the embedded adapter type, or fails parsing
		  /// with an ArgumentException. Otherwise it returns '&lt;', '=' or '&gt;' for the device
		  /// version against the embedded FirmwareVersionStr.
		  /// </summary>
		  public char CompareVersions(string VerString)
		  {
				try
				{
					 if (VerString == null || VerString.IndexOf(firmwareTurbo1_8.AdapterTypeStr) == -1)
						  return 'x';

					 // With no "MAC-" in the string, Substring throws ArgumentOutOfRangeException,
					 // and with fewer than four version fields ExtractVerNums throws
					 // ArgumentException, both handled below.
					 string strProperVers = VerString.Substring(VerString.IndexOf("MAC-"));

					 int[] VerNums = ExtractVerNums(strProperVers);
					 int[] ReqVers = ExtractVerNums(firmwareTurbo1_8.FirmwareVersionStr);

					 return CompareVerNums(VerNums, ReqVers);
				}
				catch (ArgumentException)
				{
					 // A string exactly equal to "INT5500CS" is reported as equal even though it
					 // holds no "MAC-" part to parse.
					 if (VerString == "INT5500CS")
						  return '=';

					 return 'x';
				}
		  }
	 }

	 /// <summary>
	 /// Holds six MAC bytes in one array that is created once; the setter copies into it rather
	 /// than replacing it.
	 /// </summary>
	 public class MACAddress
	 {
		  byte[] myMACAddress;

		  public MACAddress()
		  {
				myMACAddress = new byte[6];
		  }

		  public byte[] macaddress
		  {
				get { return myMACAddress; }
				// Copies the first six bytes of value; a shorter array makes Array.Copy throw.
				set { Array.Copy(value, myMACAddress, 6); }
		  }

		  /// <summary>
		  /// Formats the address as six uppercase two-digit hex bytes joined by ':'; bytes 0, 26,
		  /// 43, 60, 77, 94 give "00:1A:2B:3C:4D:5E".
		  /// </summary>
		  public static implicit operator string(MACAddress ma)
		  {
				return ma.macaddress[0].ToString("X02") + ":" +
								ma.macaddress[1].ToString("X02") + ":" +
								ma.macaddress[2].ToString("X02") + ":" +
								ma.macaddress[3].ToString("X02") + ":" +
								ma.macaddress[4].ToString("X02") + ":" +
								ma.macaddress[5].ToString("X02");
		  }

		  /// <summary>
		  /// Parses six hex fields separated by ':' and ignores any fields after the sixth. Too few
		  /// fields, a non-hex field, a value above FF or a null string all surface as
		  /// FormatException, with the original exception inside.
		  /// </summary>
		  public static implicit operator MACAddress(string strMACAddress)
		  {
				MACAddress ma = new MACAddress();

				try
				{
					 string[] strAddr = strMACAddress.Split(':');

					 for (uint i = 0; i < 6; i++)
					 {
						  ma.macaddress[i] = Convert.ToByte(strAddr[i], 16);
					 }
				}
				catch (Exception exc)
				{
					 throw new System.FormatException("MACAddress : Bad string format", exc);
				}

				return ma;
		  }
	 }

	 /// <summary>
	 /// P/Invoke declarations for the native leaplc.dll; each EntryPoint gives the exact exported
	 /// symbol that is looked up, instead of the C# method name.
	 /// </summary>
	 public class leaplc
	 {
		  // Direct upgrade of an INT5500 adapter firmware, via Ethernet
		  [DllImport("leaplc.dll", EntryPoint = "?iUpdate5500Firmware@@YAHQBE0I0I0I_N@Z")]
		  public static extern int iUpdate5500Firmware(byte[] pcMac, byte[] BootLDR, int BootLDRLen, byte[] MACImg, int MACImgLen, byte[] MACConfig, int MACConfigLen, bool BootLDRHasHeaders);

		  /// <summary>
		  /// The string pointers this call fills must be passed back to iFreeDetectDevicesStrings
		  /// with the same count.
		  /// </summary>
		  [DllImport("leaplc.dll", EntryPoint = "?iDetectDevices@@YAHPAHQAY05EQAHQAPAD@Z")]
		  public static extern int iDetectDevices(ref int nbDevices, byte[] tMACAddresses, int[] Adapters, IntPtr[] VersionStrings);

		  [DllImport("leaplc.dll", EntryPoint = "?iFreeDetectDevicesStrings@@YAXHQAPAD@Z")]
		  public static extern void iFreeDetectDevicesStrings(int nbDevices, IntPtr[] VersionStrings);

		  // Trigger the NID assign operation.
		  [DllImport("leaplc.dll", EntryPoint = "?iSetKEYs@@YAHQBE00@Z")]
		  public static extern int iSetKEYs(byte[] tMACAddresses, byte[] tDEK, byte[] tNEK);

		  // dump the INT5500 NVM image.
		  [DllImport("leaplc.dll", EntryPoint = "?iDump5500NVM@@YAHQBEQAE@Z")]
		  public static extern int iDump5500NVM(byte[] pcMac, byte[] pcImage);
	 }
}
