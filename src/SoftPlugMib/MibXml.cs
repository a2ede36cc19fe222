/*
 * Saves the in-memory HomePlug configuration (global settings, then segments, their NetPlugs and
 * each NetPlug's stations) to an XML file, and rebuilds that configuration from such a file.
 * WriteConfig walks SoftPlug.Segments, SoftPlug.NetPlugs and SoftPlug.Stations as a nested tree
 * under a SoftPlug root, writing only items flagged to be saved. ReadConfig loads the file,
 * empties the shared SoftPlug lists, then hands the Global and Segments nodes to private readers.
 * The readers chain downward: each segment is created and added before its NetPlugs are read, and
 * each NetPlug before its stations, so every child is built with a reference to its parent. Values
 * are written with ToString and read back by exact, case-sensitive string matches, while element
 * names are matched case-insensitively.
 */
using System;
using System.Xml;
using System.Text;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;

using SelroNor;


namespace SoftPlugMib
{
   /// <summary>
   /// Classe qui permet de lire/ecrire la configuration au format XML
   /// </summary>
   public class MibXml
   {
      /// <summary>
      /// Path of the XML configuration file, used for writing, reading and the ".old" backup copy.
      /// </summary>
      private string nomConfig;
      //**********************************************************************
      public MibXml( string _nomConfig)
      {
         // Only stores the path; the file is neither opened nor checked until WriteConfig or
         // ReadConfig runs.
         this.nomConfig = _nomConfig;
      }
      //**********************************************************************
      // Ecriture du fichier de config
      //**********************************************************************
      public bool WriteConfig ()
      {
         // Writes the whole configuration and returns true on success; on success it also clears
         // SoftPlug.ConfigModif, and on any failure it returns false and leaves that flag as it
         // was.
         XmlTextWriter xwMib = null;
         SoftPlugLogger.Info("WriteConfig " + nomConfig);
         try
         {
            // Faire une copie du fichier actuel
            if ( System.IO.File.Exists(this.nomConfig ) )
            {
               // The existing file is copied to the same name plus ".old", overwriting any earlier
               // backup, before the file is truncated by the writer below; this keeps the last
               // good version if the write fails partway.
               System.IO.File.Copy(this.nomConfig, this.nomConfig + ".old",true);
            }
         }
         catch (Exception ex)
         {
            // A failed backup is only logged; the write still goes ahead, so saving never depends
            // on the copy succeeding.
            SoftPlugLogger.Info ("WriteConfig: exception source=" + ex.Source + " msg=" + ex.Message);
         }
         
         try
         {
            // Creates or truncates the target file; a null encoding makes XmlTextWriter fall back
            // to UTF-8.
            xwMib = new XmlTextWriter(this.nomConfig, null);
            // Passing true writes standalone="yes" in the XML declaration.
            xwMib.WriteStartDocument(true); 
            xwMib.Formatting = Formatting.Indented;
            // The timestamp is an XML comment, so ReadConfig ignores it because it only acts on
            // element nodes.
            xwMib.WriteComment("Version du " + DateTime.Now.ToLocalTime().ToString());      
            xwMib.WriteStartElement("SoftPlug");
            
            #region +2 - Ecriture du noeud GLOBAL
            // Debug traces are emitted only when the XML bit is set in the DebugLevel mask; the
            // same test guards every Dbg call in this method.
            if((SoftPlugLogger.DebugLevel & SoftPlugLogger.DebugFields.XML) != 0)
            { SoftPlugLogger.Dbg ("WriteConfig : Deb Global");}
            xwMib.WriteStartElement("Global");
            xwMib.WriteComment("Parametres globaux de SoftPlug");
            // Each value is written with ToString, so booleans come out as "True" or "False" and
            // enums as their member names; ReadParamGlobal accepts exactly those spellings, so
            // changing the format here requires changing the reader too.
            xwMib.WriteElementString("Language", SoftPlug.Config.Language.ToString());
            xwMib.WriteElementString("Advanced", SoftPlug.Config.AdvancedMode.ToString());
            xwMib.WriteElementString("PrioChange", SoftPlug.Config.PrioChange.ToString());
            xwMib.WriteElementString("NekChange", SoftPlug.Config.NekChange.ToString());
            xwMib.WriteElementString("NekAuto", SoftPlug.Config.NekAuto.ToString());
            xwMib.WriteElementString("WifiAuto", SoftPlug.Config.WifiAuto.ToString());
            xwMib.WriteElementString("VideoAuto", SoftPlug.Config.VideoAuto.ToString());
            xwMib.WriteElementString("SaveAuto", SoftPlug.Config.SaveAuto.ToString());
            xwMib.WriteElementString("WebSearch", SoftPlug.Config.WebSearch.ToString());
            xwMib.WriteElementString("WebAuto", SoftPlug.Config.WebAuto.ToString());
            // The interface is written as a raw string, and the reader stores it back without any
            // check.
            xwMib.WriteElementString("Interface", SoftPlug.Config.LanIf);
            // The same comment text is written at the start and end of the block as a visual
            // marker; readers skip comment nodes.
            xwMib.WriteComment("Parametres globaux de SoftPlug");
            xwMib.WriteEndElement();
            if((SoftPlugLogger.DebugLevel & SoftPlugLogger.DebugFields.XML) != 0)
            { SoftPlugLogger.Dbg ("WriteConfig : Fin Global");}
            #endregion
            
            #region +1 - Ecriture du noeud SEGMENTS
            xwMib.WriteStartElement("Segments");
            xwMib.WriteComment("Segments de reseau HomePlug");
            foreach (Segment seg in SoftPlug.Segments)
            {
               if((SoftPlugLogger.DebugLevel & SoftPlugLogger.DebugFields.XML) != 0)
               { SoftPlugLogger.Dbg ("WriteConfig : Deb seg=" + seg.SegName + " config=" + seg.SegConfig);}
               // A segment for which MustBeSaved returns false is skipped entirely, together with
               // all of its NetPlugs and stations.
               if(!seg.MustBeSaved())
                  continue;
               #region +3 - Noeud SEGMENT : un segment HomePlug
               xwMib.WriteStartElement("Segment");                                   
               xwMib.WriteElementString("Name", seg.SegName);                 
               xwMib.WriteElementString("Type", seg.SegType.ToString()); 
               // Only one key element is written: NEKa when Key is set, otherwise NEKx from Keyx;
               // with neither, no key is written and ReadParamSegments cannot rebuild the segment,
               // because it needs one of the two.
               if(seg.SegNEK != null)
               {
                  if(seg.SegNEK.Key != null)
                     xwMib.WriteElementString("NEKa", seg.SegNEK.Key);
                  else if(seg.SegNEK.Keyx != null)
                     xwMib.WriteElementString("NEKx", seg.SegNEK.KeyxToString);
               }
               #region +5 - Noeud NETPLUGS : les netplugs du segment en cours
               xwMib.WriteStartElement("NetPlugs");
               xwMib.WriteComment("NetPlugs du segment " + seg.SegName);
               
               // NetPlugs are looked up per segment, so their XML nodes nest inside the segment
               // they belong to.
               foreach (NetPlug np in SoftPlug.NetPlugs.GetNetPlugsBySegment(seg))
               {
                  if((SoftPlugLogger.DebugLevel & SoftPlugLogger.DebugFields.XML) != 0)
                  { SoftPlugLogger.Dbg ("WriteConfig : Deb netPlug=" + np.NetPlugName + " config=" + np.NetPlugConfig);}
                  // NetPlugs are filtered with their own MustBeSaved, independently of the segment
                  // test above.
                  if(!np.MustBeSaved())
                     continue;
                  // A NetPlug whose configured segment is set to a different Segment object is
                  // skipped here, so it is written only under that segment; when NetPlugCfgSegment
                  // is null it is written under every segment that lists it.
                  if(np.NetPlugCfgSegment != null && !Object.ReferenceEquals(np.NetPlugCfgSegment,seg))
                     continue;
                  #region +6 - Noeud NETPLUG
                  xwMib.WriteStartElement("NetPlug");
                  if(np.NetPlugName != null)
                     xwMib.WriteElementString("Name", np.NetPlugName);
                  if(np.NetPlugMacAddress != null)
                     xwMib.WriteElementString("Mac", np.NetPlugMacAddress.ToString());
                  // DEK is written only when both the key object and its Key string exist; without
                  // it the reader passes a null DEK to the NetPlug constructor.
                  if(np.NetPlugDEK != null && np.NetPlugDEK.Key != null)
                     xwMib.WriteElementString("DEK", np.NetPlugDEK.Key);                  
                  // Type is always written, and ReadParamNetPlugs recognises only its five known
                  // names, failing on anything else.
                  xwMib.WriteElementString("Type", np.NetPlugCfgType.ToString()); 
                  #region +7 - Noeud STATIONS: les stations de la NetPlug en cours
                  xwMib.WriteStartElement("Stations");
                  xwMib.WriteComment("Stations de la NetPlug " + np.NetPlugName);
                  // Stations are nested in the same way, by looking them up per NetPlug.
                  foreach (Station sta in SoftPlug.Stations.GetStationsByNetPlug(np))
                  {
                     if((SoftPlugLogger.DebugLevel & SoftPlugLogger.DebugFields.XML) != 0)
                     { SoftPlugLogger.Dbg ("WriteConfig : Deb station=" + sta.StaName + " config=" + sta.StaConfig);}
                     // Stations are filtered on their StaConfig flag rather than a MustBeSaved
                     // call.
                     if(!sta.StaConfig)
                        continue;
                     // A station is skipped only when StaCfgNetPlug and StaIsNetPlug are both set
                     // and the configured NetPlug is not this one; when either is null, it is
                     // written under every NetPlug that lists it.
                     if(sta.StaCfgNetPlug != null && sta.StaIsNetPlug != null && !Object.ReferenceEquals(np,sta.StaCfgNetPlug))
                        continue;
                     #region +8 - Noeud STATION: une station
                     xwMib.WriteStartElement("Station"); // une station
                     if(sta.StaName != null)
                        xwMib.WriteElementString("Name", sta.StaName);
                     if(sta.StaMacAddr != null)
                        xwMib.WriteElementString("Mac", sta.StaMacAddr.ToString());
                     xwMib.WriteElementString("Type", sta.StaType.ToString());
                     // Debug.WriteLine is compiled only in debug builds, so this trace does not
                     // depend on DebugLevel.
                     System.Diagnostics.Debug.WriteLine("Write NetPlug=" + np.NetPlugName + 
                                                        " station=" + sta.StaName + " type=" + sta.GetType().ToString() + 
                                                        " StaType=" + sta.StaType.ToString());
                     // IP-specific fields are written only for IP stations; IpDhcp is always
                     // included for them, while address, mask, gateway and password are written
                     // only when set.
                     if( sta is StationIp || sta is StationIpWifi || sta is StationIpVideo)
                     {
                        StationIp spIp = (StationIp) sta;
                        // On reading, addresses are passed on only when IpDhcp is "False"; with
                        // "True" the IpAddr, IpMask and IpGw values written below are parsed but
                        // not used.
                        xwMib.WriteElementString("IpDhcp", ((StationIp)sta).StaIpCfgDhcp.ToString());
                        if(((StationIp)sta).StaIpCfgAddr != null)
                           xwMib.WriteElementString("IpAddr", ((StationIp)sta).StaIpCfgAddr.ToString());
                        if(((StationIp)sta).StaIpCfgMask != null)
                           xwMib.WriteElementString("IpMask", ((StationIp)sta).StaIpCfgMask.ToString());
                        if(((StationIp)sta).StaIpCfgDefaultGW != null)
                           xwMib.WriteElementString("IpGw", ((StationIp)sta).StaIpCfgDefaultGW.ToString());
                        if(((StationIp)sta).StaIpCfgMngtPasswd != null)
                           xwMib.WriteElementString("MngtPasswd",((StationIp)sta).StaIpCfgMngtPasswd);
                        // Video fields are written only for StationIpVideo; refresh and resolution
                        // use enum member names such as "_50HZ" or "_640X480", matching the
                        // reader's literals.
                        if( sta is StationIpVideo)
                        {
                           StationIpVideo spIpVideo = (StationIpVideo) spIp;
                           if(spIpVideo.StaVideoCfgName != null)
                              xwMib.WriteElementString("VideoName",spIpVideo.StaVideoCfgName);
                           xwMib.WriteElementString("VideoRefresh",spIpVideo.StaVideoCfgRefresh.ToString());
                           xwMib.WriteElementString("VideoResolution",spIpVideo.StaVideoCfgResolution.ToString());
                        }
                        // Wifi fields are written only for StationIpWifi; the remote MAC uses
                        // PhysicalAddress.ToString, whose hex-digit form PhysicalAddress.Parse
                        // accepts on reading.
                        if( sta is StationIpWifi)
                        {
                           StationIpWifi spIpWifi = (StationIpWifi) spIp;
                           if(spIpWifi.StaWifiCfgSsid != null)
                              xwMib.WriteElementString("WifiSsid",spIpWifi.StaWifiCfgSsid);
                           if(spIpWifi.StaWifiCfgWep != null)
                              xwMib.WriteElementString("WifiWep",spIpWifi.StaWifiCfgWep);
                           xwMib.WriteElementString("WifiApMode",spIpWifi.StaWifiCfgApMode.ToString());
                           if(spIpWifi.StaWifiCfgRemoteMac != null)
                              xwMib.WriteElementString("WifiRemoteMac",spIpWifi.StaWifiCfgRemoteMac.ToString());
                        }
                     }
                     // Closes Station; every WriteStartElement above has a matching
                     // WriteEndElement, and nesting breaks if any is removed.
                     xwMib.WriteEndElement(); // une station
                     if((SoftPlugLogger.DebugLevel & SoftPlugLogger.DebugFields.XML) != 0)
                     { SoftPlugLogger.Dbg ("WriteConfig : Fin station=" + sta.StaName);}
                     #endregion
                  }
                  // Closing marker comment, mirroring the one written when the Stations element
                  // was opened.
                  xwMib.WriteComment("Stations de la NetPlug " + np.NetPlugName);
                  // Closes Stations, then the next call closes NetPlug, in the reverse order they
                  // were opened.
                  xwMib.WriteEndElement(); // Fin Stations
                 
                  xwMib.WriteEndElement(); // Fin NetPlug
                  if((SoftPlugLogger.DebugLevel & SoftPlugLogger.DebugFields.XML) != 0)
                  { SoftPlugLogger.Dbg ("WriteConfig : Fin netPlug=" + np.NetPlugName);}
                  #endregion
                  #endregion          
               }
               xwMib.WriteComment("NetPlugs du segment " + seg.SegName);
               
               // Closes NetPlugs, then Segment, so each segment node holds its name, type, key and
               // NetPlugs.
               xwMib.WriteEndElement(); // Fin NetPlugs
               #endregion   
               xwMib.WriteEndElement(); // Fin Segment
               if((SoftPlugLogger.DebugLevel & SoftPlugLogger.DebugFields.XML) != 0)
               { SoftPlugLogger.Dbg ("WriteConfig : Fin seg=" + seg.SegName);}
               #endregion
            }
            xwMib.WriteComment("Segments de reseau HomePlug");
            // Closes Segments; Global and Segments are the only children of the root that
            // ReadConfig handles.
            xwMib.WriteEndElement();  // Fin Segments
            #endregion
            
            // Closes the root, ends the document, and flushes buffered output to the file before
            // closing.
            xwMib.WriteEndElement();  // Fin SoftPlug
            xwMib.WriteEndDocument();
            xwMib.Flush();
	         xwMib.Close();
         }
         catch (System.Exception e)
         {
            // Any exception, including one thrown partway through, returns false; the file may
            // then be incomplete, and the ".old" copy holds the previous contents.
            SoftPlugLogger.Info("WriteConfig " +  nomConfig + " : ERR " + e.Message);
            return false;
         }
         finally
         {
            // Ensures the file handle is released on the error path as well.
            if(xwMib != null)
               xwMib.Close();
         }
         // Indiquer que la config n'a pas ete modifiee
         SoftPlug.ConfigModif = false;
         // Reached only after a complete write, once ConfigModif has been reset.
         SoftPlugLogger.Info("WriteConfig " +  nomConfig + " : OK");
         return true;
      }
      //**********************************************************************
      // Lecture du fichier de config
      //**********************************************************************
      public bool ReadConfig ()
      {
         // Create an XML document object.
         XmlDocument xmlDoc = new XmlDocument();
         // With no resolver, loading does not fetch external resources such as DTDs or entities
         // referenced by the file.
         xmlDoc.XmlResolver = null;
         SoftPlugLogger.Info("readConfig " +  nomConfig);
         
         #region +1 - Loading the config file.
         try
         {
            // A file that is missing or not well-formed is rejected here, before anything is
            // cleared, so the configuration already in memory stays untouched.
            xmlDoc.Load(this.nomConfig);
         }
         catch (Exception e)
         {
           SoftPlugLogger.Info("Erreur " + e.Message + " dans le chargement de " +  nomConfig);
           return false;
         }
         #endregion
         
         #region +1 - Raz de la config actuelle
         try
         {
            // From here on, the current segments, NetPlugs and stations are discarded; any later
            // failure returns false with the lists only partly rebuilt from the file.
            SoftPlug.Segments.Clear();
            SoftPlug.NetPlugs.Clear();
            SoftPlug.Stations.Clear();
            Segment.RazConfig();
            NetPlug.RazConfig();
            Station.RazConfig();
            // Called after the three lists and the per-class RazConfig calls, and before any
            // segment is read from the file.
            SoftPlug.Segments.InitNoSegment();
         }
         catch (Exception e)
         {
            SoftPlugLogger.Info("Impossible d'effacer les listes de SoftPlug : Err=" + e.Message );

            return false;
         }     
         #endregion
         
         
         #region +1 - Initialisation 
         XmlNode root = xmlDoc.DocumentElement;
         // Rejects a document that has no root element.
         if (root == null)
         {
            SoftPlugLogger.Info("File " + nomConfig + " : Not an XML file");
            return false;
         }
         // The root name comparison is case-sensitive, so only "SoftPlug" is accepted, while the
         // child parameter names below are compared case-insensitively.
         if (!root.Name.Equals("SoftPlug"))
         {
            SoftPlugLogger.Info("File " + nomConfig + " : Root should be SoftPlug");
            return false;
         }
         #endregion
         
         #region +1 - Traiter le contenu du noeud SoftPlug
         // Root children are processed in document order; only Global and Segments are handled,
         // comments and unknown nodes are ignored, and either section may appear more than once,
         // each occurrence applying on top of the last.
         foreach (XmlNode node in root.ChildNodes)
         {
           if(node.Name.Equals("Global"))
           {
              // The first failing section stops the load, but settings from sections already read
              // stay applied.
              if(!ReadParamGlobal(node))
              {
                 SoftPlugLogger.Info("File " + nomConfig + " : error in global params"); 
                 return false;
              }
           }
           else if (node.Name.Equals("Segments"))
           {
               if(!ReadParamSegments(node))
               {
                 SoftPlugLogger.Info("File " + nomConfig + " : error in segments");
                 return false;
               }
           }
         }
         #endregion
         SoftPlugLogger.Info("readConfig " +  nomConfig + " : OK");
         return true;
      }
      //**********************************************************************
      // Lecture des parametres globaux sur le noeud mib
      //**********************************************************************
      private bool ReadParamGlobal(XmlNode _global)
      {
         // Applies each recognised child of Global to SoftPlug.Config, returning false on the
         // first invalid value; settings applied before that point stay set, unknown names are
         // ignored, and an empty Global returns true without changing anything.
         foreach (XmlNode nodeParam in _global.ChildNodes)
         {
            // Only elements holding exactly one text node are read, so an empty element such as
            // <Language/> or one containing CDATA or nested markup is silently skipped.
            if( nodeParam.NodeType == XmlNodeType.Element &&
                nodeParam.ChildNodes.Count == 1 &&
                nodeParam.FirstChild.NodeType == XmlNodeType.Text )
            {
               // Lower-casing the name makes element names case-insensitive, for example
               // <WIFIAUTO> and <WifiAuto> both match "wifiauto", whereas values remain
               // case-sensitive.
               string paramName = nodeParam.Name.ToLower();
               string paramValeur = nodeParam.FirstChild.Value;
               if( paramName.Equals("language"))
               {
                  // Only the three spellings "Auto", "Francais" and "English" are accepted;
                  // "english", for example, falls through to the error branch.
                  if(paramValeur.Equals("Auto"))
                      SoftPlug.Config.Language = SoftPlugLanguage.Auto;
                  else if (paramValeur.Equals("Francais"))
                      SoftPlug.Config.Language = SoftPlugLanguage.Francais;
                  else if(paramValeur.Equals("English"))
                      SoftPlug.Config.Language = SoftPlugLanguage.English;
                  else
                  {
                      // The error goes only to the debug output; the caller logs a generic
                      // global-params error.
                      System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                     return false;
                  }
               }
               else if( paramName.Equals("advanced"))
               {
                  // Booleans must be exactly "True" or "False", as produced by bool.ToString in
                  // WriteConfig; "true" or "1" fails the whole read. The same rule applies to
                  // every flag below.
                  if( paramValeur.Equals("False"))
                     SoftPlug.Config.AdvancedMode = false;
                  else if( paramValeur.Equals("True"))
                     SoftPlug.Config.AdvancedMode = true;
                  else
                  {
                      System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                     return false;
                  }
               }
               else if(paramName.Equals("priochange"))
               {
                  if( paramValeur.Equals("False"))
                     SoftPlug.Config.PrioChange = false;
                  else if( paramValeur.Equals("True"))
                     SoftPlug.Config.PrioChange = true;
                  else
                  {
                      System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                     return false;
                  }
               }
               else if(paramName.Equals("nekchange"))
               {
                  if( paramValeur.Equals("False"))
                     SoftPlug.Config.NekChange = false;
                  else if( paramValeur.Equals("True"))
                     SoftPlug.Config.NekChange = true;
                  else
                  {
                      System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                     return false;
                  }
               }
               else if(paramName.Equals("nekauto"))
               {
                  if( paramValeur.Equals("False"))
                     SoftPlug.Config.NekAuto = false;
                  else if( paramValeur.Equals("True"))
                     SoftPlug.Config.NekAuto = true;
                  else
                  {
                      System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                     return false;
                  }
               }
               else if(paramName.Equals("wifiauto"))
               {
                  if( paramValeur.Equals("False"))
                     SoftPlug.Config.WifiAuto = false;
                  else if( paramValeur.Equals("True"))
                     SoftPlug.Config.WifiAuto = true;
                  else
                  {
                      System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                     return false;
                  }
               }
               else if(paramName.Equals("videoauto"))
               {
                  if( paramValeur.Equals("False"))
                     SoftPlug.Config.VideoAuto = false;
                  else if( paramValeur.Equals("True"))
                     SoftPlug.Config.VideoAuto = true;
                  else
                  {
                      System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                     return false;
                  }
               }
               else if(paramName.Equals("saveauto"))
               {
                  if( paramValeur.Equals("False"))
                     SoftPlug.Config.SaveAuto = false;
                  else if( paramValeur.Equals("True"))
                     SoftPlug.Config.SaveAuto = true;
                  else
                  {
                      System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                     return false;
                  }
               }
               else if(paramName.Equals("websearch"))
               {
                  if( paramValeur.Equals("False"))
                     SoftPlug.Config.WebSearch = false;
                  else if( paramValeur.Equals("True"))
                     SoftPlug.Config.WebSearch = true;
                  else
                  {
                      System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                     return false;
                  }
               }               
               else if(paramName.Equals("webauto"))
               {
                  if( paramValeur.Equals("False"))
                     SoftPlug.Config.WebAuto = false;
                  else if( paramValeur.Equals("True"))
                     SoftPlug.Config.WebAuto = true;
                  else
                  {
                      System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                     return false;
                  }
               }              
               else if(paramName.Equals("interface"))
               {
                  // ne pas mettre a jour l'ip maintenant pour ne pas declencher de l'emission trame
                  SoftPlug.Config.LanIf = paramValeur;
               }
            }
         }
         // Also reached when no recognised parameter was found; the Interface value is stored
         // as-is, without validation.
         return true;
      }
      //**********************************************************************
      // Lecture des parametres des segments sur le noeud mib
      //**********************************************************************
      private bool ReadParamSegments(XmlNode _segments)
      {
         // un segment en cours de decodage
         foreach (XmlNode nodeSegment in _segments.ChildNodes)
         {
            // Each Segment element is processed in two passes: first its scalar parameters build
            // and register the Segment, then its NetPlugs child is read with that Segment as the
            // parent. Nodes with other names are ignored.
            if(nodeSegment.NodeType == XmlNodeType.Element && nodeSegment.Name.Equals("Segment"))
            {
               // A missing Name leaves segName null, and it is passed to the constructor as null.
               string   segName = null;
               string   segType = null;
               string   NEKa = null;
               string   NEKx = null;
               // Default used when the Type element is absent.
               SegmentType segmentType = SegmentType.HomePlug14M85M;
               // les parametres du segment
               
               foreach (XmlNode nodeParam in nodeSegment.ChildNodes)
               {
                  // Same filter as in ReadParamGlobal: the element must contain exactly one text
                  // node to be read.
                  if( nodeParam.NodeType == XmlNodeType.Element &&
                      nodeParam.ChildNodes.Count == 1 &&
                      nodeParam.FirstChild.NodeType == XmlNodeType.Text )
                  {
                     string paramName = nodeParam.Name.ToLower();
                     string paramValeur = nodeParam.FirstChild.Value;
                     if(paramName.Equals("name"))
                     {
                        segName = paramValeur;
                     }
                     else if(paramName.Equals("neka"))
                     {
                        NEKa = paramValeur;
                     }
                     else if(paramName.Equals("nekx"))
                     {
                        NEKx = paramValeur;
                     }
                     else if(paramName.Equals("type"))
                     {
                        // Accepts exactly "HomePlug14M85M" or "HomePlugAV", the enum names
                        // WriteConfig produces.
                        if(paramValeur.Equals("HomePlug14M85M"))
                           segmentType = SegmentType.HomePlug14M85M;
                        else if(paramValeur.Equals("HomePlugAV"))
                           segmentType = SegmentType.HomePlugAV;
                        else
                        {
                           System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                           // Returning false abandons this segment and all following ones;
                           // segments already added remain in SoftPlug.Segments.
                           return false;
                        }
                     }
                  }
               } // foreach (XmlNode nodeParam in nodeSegment.ChildNodes)
               // toutes les donnees du segment sont disponibles
               Segment seg = null;
               try
               {
                  // When both keys are present, NEKa wins and NEKx is ignored.
                  if (NEKa != null)
                  {
                     seg = new Segment(segName, segmentType,NEKa);   
                  }
                  else if (NEKx != null)
                  {
                     int nbCar;
                     // Converts the NEKx text back to a byte array for the byte-array constructor
                     // overload.
                     byte[] tabByteNEKx = HexEncoding.GetBytes(NEKx, out nbCar);
                     seg = new Segment(segName, segmentType,tabByteNEKx);   
                  }
                  // When neither NEKa nor NEKx was found, seg is still null, so this line throws
                  // and the catch below makes the whole read return false.
                  seg.SegConfig = true;
                  SoftPlug.Segments.Add(seg);
               }
               catch(Exception e)
               {
                  // Covers constructor exceptions as well as the missing-key case.
                  System.Diagnostics.Debug.WriteLine("Could not add segment=" + segName + " Err=" + e.Message);
                  return false;
               }
               // The second pass runs only after the segment has been added, so NetPlugs are
               // created against a Segment that is already registered.
               foreach (XmlNode nodeParam in nodeSegment.ChildNodes)
               {
                  // This name test is case-sensitive and has no node-type check; text and comment
                  // nodes never match because their names start with "#".
                  if(nodeParam.Name.Equals("NetPlugs"))
                  {
                     if (! ReadParamNetPlugs(nodeParam,seg))
                        return false;
                  }
               } // foreach (XmlNode nodeParam in nodeSegment.ChildNodes)  
            } // if(nodeSegment.NodeType == XmlNodeType.Element && nodeSegment.Name.Equals("Segment"))
         } // foreach (XmlNode nodeSegment in _segments.ChildNodes)
         return true;
      }
      /// <summary>
      /// Builds each NetPlug under the NetPlugs node, registers it, and then reads its Stations
      /// with it as the parent; returns false on the first failure, leaving any NetPlugs already
      /// added in place.
      /// </summary>
      private bool ReadParamNetPlugs(XmlNode _xnNetPlugs, Segment _seg)
      {
         // une netplug en cours de decodage
         foreach (XmlNode netPlugNode in _xnNetPlugs.ChildNodes)
         {
            // Only elements named exactly "NetPlug" are handled; other children of NetPlugs are
            // ignored.
            if(netPlugNode.NodeType == XmlNodeType.Element && netPlugNode.Name.Equals("NetPlug"))
            {
               string netPlugName = null;
               string netPlugMacAddress  = null;
               string netPlugDEK  = null;
               // Default used when the Type element is missing.
               NetPlugType netPlugType = NetPlugType.CPL14M;
               // Lire les parametres de la netplug
               foreach (XmlNode nodeParam in netPlugNode.ChildNodes)
               {
                  if( nodeParam.NodeType == XmlNodeType.Element &&
                      nodeParam.ChildNodes.Count == 1 &&
                      nodeParam.FirstChild.NodeType == XmlNodeType.Text )
                  {
                     string paramName = nodeParam.Name.ToLower();
                     string paramValeur = nodeParam.FirstChild.Value;
                     if(paramName.Equals("name"))
                     {
                        netPlugName = paramValeur;
                     }
                     else if(paramName.Equals("mac"))
                     {
                        netPlugMacAddress = paramValeur;
                     }
                     else if(paramName.Equals("dek"))
                     {
                        netPlugDEK = paramValeur;
                     }
                     else if(paramName.Equals("type"))
                     {
                        // The five accepted strings are the NetPlugType member names; any other
                        // value makes the whole read fail.
                        if(paramValeur.Equals("CPL14M"))
                           netPlugType = NetPlugType.CPL14M;
                        else if(paramValeur.Equals("CPL14MUSB"))
                           netPlugType = NetPlugType.CPL14MUSB;
                        else if(paramValeur.Equals("CPL200M"))
                           netPlugType = NetPlugType.CPL200M;
                        else if(paramValeur.Equals("CPL85M"))
                           netPlugType = NetPlugType.CPL85M;
                        else if(paramValeur.Equals("CPL85MHUB"))
                           netPlugType = NetPlugType.CPL85MHUB;
                        else
                        {
                           System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                           return false;
                        }
                     }
                  } // param noeud de netplug
               } // foreach Lire les parametres de la netplug
               
               // Les parametres de la netplug sont pret
               NetPlug np = null;
               try
               {
                  // MAC, name and DEK are passed on as raw strings, possibly null; any exception
                  // the constructor raises is caught below and turns into a false return.
                  np = new NetPlug(netPlugMacAddress, netPlugName, netPlugDEK, netPlugType,_seg,true);
                  // Marks the NetPlug as part of the saved configuration before it is added to
                  // SoftPlug.NetPlugs.
                  np.NetPlugConfig = true;
                  SoftPlug.NetPlugs.Add(np);
               }
               catch(Exception e)
               {
                  System.Diagnostics.Debug.WriteLine("Could not add NetPlug=" + netPlugName + " Err=" + e.Message);
                  return false;
               }
               
               // Lire les noeuds STATIONS de la NetPlug avec ses stations
               foreach (XmlNode nodeParam in netPlugNode.ChildNodes)
               {
                  // Case-sensitive match on "Stations"; the NetPlug is already registered at this
                  // point, so the stations are built against it.
                  if(nodeParam.Name.Equals("Stations"))
                  {
                     if (! ReadParamStations(nodeParam,np))
                        return false;
                  }

               } // foreach (XmlNode nodeParam in netPlugNode.ChildNodes)  
            } // if(netPlugNode.NodeType == XmlNodeType.Element && netPlugNode.Name.Equals("NetPlug"))
         } // foreach (XmlNode netPlugNode in _xnNetPlugs.ChildNodes)
         return true;
      }
      /// <summary>
      /// Builds one station per Station element under the Stations node, choosing the class from
      /// the Type value, and returns false on the first invalid value or construction error.
      /// </summary>
      private bool ReadParamStations(XmlNode _xnStations, NetPlug _netPlug)
      {   
         // dans un noeud STATIONS
         foreach (XmlNode staNode in _xnStations.ChildNodes)
         {
            // Only elements named exactly "Station" are processed.
            if(staNode.NodeType == XmlNodeType.Element && staNode.Name.Equals("Station"))
            {
               
               // Recuperer dans le noeud les parametres de la station
               string   staName = null;
               string   staMacAddr = null;
               StationType staType = StationType.PC;
               // DHCP defaults to true, so a station with no IpDhcp element is built in DHCP mode,
               // and any addresses in the file are then not used.
               bool     staIpCfgDhcp = true;
               IPAddress staIpCfgAddr = null;
               IPAddress staIpCfgMask = null;
               IPAddress staIpCfgGW = null;
               string   staIpCfgMngtPasswd = null;
               string   staVideoCfgName = null;
               // Video and wifi defaults are used when their elements are absent; they matter only
               // for the matching station types.
               StationIpVideoRefresh staVideoRefresh = StationIpVideoRefresh._50HZ;
               StationIpVideoResolution staVideoResolution = StationIpVideoResolution._320X240;
               string staWifiCfgSsid = null;
               string staWifiCfgWep = null;
               bool   staWifiCfgApMode = true;
               // Each station's values start from these defaults, so nothing carries over from the
               // previous Station element.
               PhysicalAddress staWifiCfgRemoteMac = null;

               foreach (XmlNode nodeParam in staNode.ChildNodes)
               {
                  if( nodeParam.NodeType == XmlNodeType.Element &&
                      nodeParam.ChildNodes.Count == 1 &&
                      nodeParam.FirstChild.NodeType == XmlNodeType.Text )
                  {
                     string paramName = nodeParam.Name.ToLower();
                     string paramValeur = nodeParam.FirstChild.Value;
                     if(paramName.Equals("name"))
                        staName = paramValeur;
                     else if(paramName.Equals("mac"))
                        staMacAddr = paramValeur;
                     else if(paramName.Equals("type"))
                     {
                        // Eight type names are accepted; the Type value alone decides below which
                        // class is built.
                        if(paramValeur.Equals("PC"))
                           staType = StationType.PC;
                        else if(paramValeur.Equals("LEAVIDEO1"))
                           staType = StationType.LEAVIDEO1;
                        else if(paramValeur.Equals("LEAWIFI1"))
                           staType = StationType.LEAWIFI1;
                        else if(paramValeur.Equals("LEAWIFI2"))
                           staType = StationType.LEAWIFI2;
                        else if(paramValeur.Equals("OTHER"))
                           staType = StationType.OTHER;
                        else if(paramValeur.Equals("PRINTER"))
                           staType = StationType.PRINTER;
                        else if(paramValeur.Equals("ROUTER"))
                           staType = StationType.ROUTER;
                        else if(paramValeur.Equals("SERVER"))
                           staType = StationType.SERVER;
                        else
                        {
                           System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                           return false;
                        }
                     }
                     else if(paramName.Equals("ipdhcp"))
                     {
                        // Exact "True"/"False" matching, as for the global flags.
                        if(paramValeur.Equals("False"))
                           staIpCfgDhcp = false;
                        else if(paramValeur.Equals("True"))
                           staIpCfgDhcp = true;
                        else
                        {
                           System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                           return false;
                        }
                     }
                     else if(paramName.Equals("ipaddr"))
                     {
                        try
                        {
                           // IPAddress.Parse throws on malformed text such as "192.168.1", and the
                           // catch turns that into a false return for the whole read.
                           staIpCfgAddr = IPAddress.Parse(paramValeur);
                        }
                        catch (Exception e)
                        {
                           System.Diagnostics.Debug.WriteLine("IpAddr=" + paramValeur + " Err=" + e.Message);
                           return false;
                        }
                     }
                     else if(paramName.Equals("ipmask"))
                     {
                        try
                        {
                           staIpCfgMask = IPAddress.Parse(paramValeur);
                        }
                        catch (Exception e)
                        {
                           System.Diagnostics.Debug.WriteLine("IpMask=" + paramValeur + " Err=" + e.Message);
                           return false;
                        }
                     }
                     else if(paramName.Equals("ipgw"))
                     {
                        try
                        {
                           staIpCfgGW = IPAddress.Parse(paramValeur);
                        }
                        catch (Exception e)
                        {
                           System.Diagnostics.Debug.WriteLine("IpGw=" + paramValeur + " Err=" + e.Message);
                           return false;
                        }
                     }
                     else if(paramName.Equals("mngtpasswd"))
                     {
                        staIpCfgMngtPasswd = paramValeur;
                     }
                     else if(paramName.Equals("videorefresh"))
                     {
                        if(paramValeur.Equals("_50HZ"))
                           staVideoRefresh = StationIpVideoRefresh._50HZ;
                        else if(paramValeur.Equals("_60HZ"))
                           staVideoRefresh = StationIpVideoRefresh._60HZ;
                        else
                        {
                           System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                           return false;
                        }
                     }
                     else if(paramName.Equals("videoname"))
                     {
                        staVideoCfgName = paramValeur;
                     }
                     else if(paramName.Equals("videoresolution"))
                     {
                        if(paramValeur.Equals("_640X480"))
                           staVideoResolution = StationIpVideoResolution._640X480;
                        else if(paramValeur.Equals("_320X240"))
                           staVideoResolution = StationIpVideoResolution._320X240;
                        else
                        {
                           System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                           return false;
                        }
                     }
                     else if(paramName.Equals("wifissid"))
                     {
                        staWifiCfgSsid = paramValeur;
                     }
                     else if(paramName.Equals("wifiwep"))
                     {
                        staWifiCfgWep = paramValeur;
                     }
                     else if(paramName.Equals("wifiapmode"))
                     {
                        if(paramValeur.Equals("False"))
                           staWifiCfgApMode = false;
                        else if(paramValeur.Equals("True"))
                           staWifiCfgApMode = true;
                        else
                        {
                           System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur);   
                           return false;
                        }
                     }
                     else if(paramName.Equals("wifiremotemac"))
                     {
                        try
                        {
                           // PhysicalAddress.Parse throws on malformed text, which likewise fails
                           // the whole read.
                           staWifiCfgRemoteMac = PhysicalAddress.Parse(paramValeur);
                        }
                        catch (Exception e)
                        {
                           System.Diagnostics.Debug.WriteLine("Parm error : " + paramName + "=" + paramValeur + "Err:" + e.Message);   
                           return false;
                        }
                     }
                  }
               } // foreach (XmlNode nodeParam in staNode.ChildNodes)
               
               // on doit maintenant terminer la station
               Station sta = null;
               try
               {
                  // The class is chosen from staType alone: LEAVIDEO1 builds a StationIpVideo,
                  // LEAWIFI1 or LEAWIFI2 a StationIpWifi, and any other type a plain Station.
                  if(staType == StationType.LEAVIDEO1)
                  {
                     StationIpVideo staVideo = null;
                     if(staIpCfgDhcp)
                     {
                        staVideo = new StationIpVideo(staMacAddr, staName, staType, 
                                                      null, _netPlug,true,true );
                     }
                     else
                     {
                        staVideo = new StationIpVideo(staMacAddr, staName, staType,null, _netPlug,true, false,
                                                      staIpCfgAddr, staIpCfgMask, staIpCfgGW );
                     }
                     staVideo.StaConfig = true;
                     SoftPlug.Stations.Add(staVideo);
                     // Optional values are applied only when present in the file, after the
                     // station has been added; an absent password or name leaves whatever the
                     // constructor set.
                     if(staIpCfgMngtPasswd != null)
                     {
                        staVideo.StaIpCfgMngtPasswd = staIpCfgMngtPasswd;
                     }
                     if(staVideoCfgName != null)
                     {
                        staVideo.StaVideoCfgName = staVideoCfgName;
                     }
                     // Refresh and resolution are always assigned, falling back to _50HZ and
                     // _320X240 when the file omits them.
                     staVideo.StaVideoCfgRefresh = staVideoRefresh;
                     staVideo.StaVideoCfgResolution  = staVideoResolution;
                     
                  }
                  else if(staType == StationType.LEAWIFI1 || staType == StationType.LEAWIFI2)
                  { 
                     StationIpWifi staWifi = null;
                     // The DHCP choice follows the same rule as for video stations.
                     if(staIpCfgDhcp)
                     {
                        staWifi = new StationIpWifi(staMacAddr, staName, staType, 
                                                    null, _netPlug,true, true );
                     }
                     else
                     {
                        staWifi = new StationIpWifi(staMacAddr, staName, staType,null, _netPlug,true, false,
                                                    staIpCfgAddr, staIpCfgMask, staIpCfgGW );
                     }
                     staWifi.StaConfig = true;
                     SoftPlug.Stations.Add(staWifi);
                     if(staIpCfgMngtPasswd != null)
                     {
                        staWifi.StaIpCfgMngtPasswd = staIpCfgMngtPasswd;
                     }
                     if(staWifiCfgSsid != null)
                     {
                        staWifi.StaWifiCfgSsid = staWifiCfgSsid;
                     }
                     if(staWifiCfgWep != null)
                     {
                        staWifi.StaWifiCfgWep = staWifiCfgWep;
                     }
                     // AP mode is always assigned and defaults to true when the element is
                     // missing.
                     staWifi.StaWifiCfgApMode = staWifiCfgApMode;
                     if(staWifiCfgRemoteMac != null)
                     {
                        staWifi.StaWifiCfgRemoteMac = staWifiCfgRemoteMac;
                     }
                  }
                  else
                  {
                     // A plain Station receives no IP, video or wifi values, even when the file
                     // contains them for this node.
                     sta = new Station(staMacAddr, staName, staType, null,      _netPlug,true);
                     sta.StaConfig = true;
                     SoftPlug.Stations.Add(sta);
                  }
                 
               }
               catch(Exception e)
               {
                  // Any constructor or setter exception in the block above ends the read with
                  // false; stations already added stay in SoftPlug.Stations.
                  System.Diagnostics.Debug.WriteLine("Could not add Station=" + staName + " Err=" + e.Message);
                  return false;
               }

            } // staNode.NodeType == XmlNodeType.Element && staNode.Name.Equals("Station"))
         } // Pour tous les sous elements 
         // Also returned for an empty Stations node, in which case no station is added.
         return true;
      }
   }
}
