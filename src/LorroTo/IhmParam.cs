/*
 * Builds the program's settings once, in the constructor. It finds the data and program folders in
 * the local machine registry, falling back to the working folder and the assembly's folder. It
 * then reads an XML resource embedded in the assembly and overrides the field defaults from its
 * Help, General and Debug sections, each handed to its own reader that copies the text of known
 * leaf elements into fields. The configuration path is built and the logger started in the data
 * folder only after a full read; a load or validation failure returns early, leaving the remaining
 * defaults in place and the logger untouched.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Reflection;
using Microsoft.Win32;

using SelroNor;

namespace LorroTo
{
    /// <summary>
    /// Classe contenant la configuration de IHM SoftPlug (fichier embarqué XML)
    /// </summary>
    public class IhmParam
    {
        /// <summary>
        /// Defaults kept when the embedded resource is missing or unreadable, or lacks the matching
        /// element; the section readers overwrite them one at a time.
        /// </summary>
        public string WebDefaultUrl = "http://www.vendor.example/";
        public string WebSupportUrl = "http://www.vendor.example/";
        public string WebUpdateUrl = "http://www.vendor.example/";
        public string DefaultConfigName = "SoftPlug.xml";
        /// <summary>
        /// Holds the bare file name until the constructor reaches its end, where it becomes a full
        /// path under the data folder.
        /// </summary>
        public string PathConfigName = "SoftPlug.xml";
        public string DefaultMacAddress = "MacAddressLEA";
        /// <summary>
        /// Set from the Debug section; text that does not parse as an integer sets it to 0.
        /// </summary>
        public int DebugFlag = 0;
        public string InfoFile = "softPlug.log";
        public string DebugFile = "softPlug.deb";
        /// <summary>
        /// Filled first from the registry, then from the fallbacks in the constructor, so it is
        /// never null once the constructor returns.
        /// </summary>
        public string SoftPlugDataDir = null;
        public string SoftPlugProgDir = null;

        public IhmParam()
        {
            XmlDocument doc = new XmlDocument();
            string fileName = "icf_SoftPlugParam.xml";

            Assembly _assembly = Assembly.GetExecutingAssembly();

            // Chemin de l'installation
            try
            {
                // If the key is absent, OpenSubKey returns null and the next GetValue throws; the
                // catch logs it and both folders stay null so the fallbacks below apply. The
                // Program value is a file path, so only its folder is kept.
                RegistryKey spKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LEA\\SoftPlug");
                SoftPlugDataDir = (string)spKey.GetValue("Data");
                SoftPlugProgDir = Path.GetDirectoryName( (string)spKey.GetValue("Program") );
                spKey.Close();
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("SoftPlug DataDir or ProgDir not registered : " + e.Message);
            }
            // A data folder that is unregistered, empty or no longer on disk is replaced by the
            // working folder, and an unregistered program folder by the program's own, so later
            // paths always have a base.
            if (SoftPlugDataDir == null || SoftPlugDataDir.Equals("") || !Directory.Exists(SoftPlugDataDir))
            {
                SoftPlugDataDir = Environment.CurrentDirectory;
            }
            if (SoftPlugProgDir == null)
                SoftPlugProgDir = Path.GetDirectoryName(_assembly.Location);
            System.Diagnostics.Debug.WriteLine("SoftPlug DataDir=" + SoftPlugDataDir);

            Stream resourceStream;
            try
            {
                // The resource is looked up as the prefix plus the file name; under any other name
                // it is not found, and the constructor returns before the logger is set up.
                resourceStream = _assembly.GetManifestResourceStream("Main.Resources." + fileName);
                if (resourceStream == null)
                {
                    System.Diagnostics.Debug.WriteLine("Fichier " + fileName + " non incorporé aux resources");
                    return;
                }
                // The using block disposes the stream even when Load throws on malformed XML,
                // which the catch then reports.
                using (resourceStream)
                    doc.Load(resourceStream);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("IhmParam Fichier " + fileName + " Erreur " + e.Message);
                return;
            }

            // Vérifie qu'il s'agit bien d'un fichier valide
            XmlNode _root = doc.DocumentElement;
            if (_root == null)
            {
                System.Diagnostics.Debug.WriteLine("IhmParam File " + fileName + " : Not an XML file");
                return;
            }
            // The comparison is case-sensitive, so any other root element ends the load with all
            // defaults kept.
            if (!_root.Name.Equals("icf_SoftPlugParam"))
            {
                System.Diagnostics.Debug.WriteLine("IhmParam File " + fileName + " : Root should be icf_SoftPlugParam");
                return;
            }

            // Top-level children are read in document order; unknown names and comment nodes are
            // ignored, and a repeated section is read again, so its values override the earlier
            // ones.
            foreach (XmlNode _global in _root.ChildNodes)
            {
                if (_global.Name.Equals("Help"))
                {
                    if (!ReadParamHelp(_global))
                    {
                        System.Diagnostics.Debug.WriteLine("IhmParam File " + fileName + " : error in Help params");
                        return;
                    }
                    continue;
                }
                if (_global.Name.Equals("General"))
                {
                    if (!ReadParamGeneral(_global))
                    {
                        System.Diagnostics.Debug.WriteLine("IhmParam File " + fileName + " : error in General params");
                        return;
                    }
                    continue;
                }
                if (_global.Name.Equals("Debug"))
                {
                    if (!ReadParamDebug(_global))
                    {
                        System.Diagnostics.Debug.WriteLine("IhmParam File " + fileName + " : error in Debug params");
                        return;
                    }
                    continue;
                }
            }

            // Built only here, after every section is read, so a name taken from General is used:
            // for example, data folder C:\Data and name app.xml give C:\Data\app.xml.
            PathConfigName = SoftPlugDataDir + @"\" + DefaultConfigName;
            // The info and debug file names, possibly replaced by the Debug section, are both
            // placed in the data folder.
            SoftPlugLogger.Init(SoftPlugDataDir + @"\" + InfoFile, SoftPlugDataDir + @"\" + DebugFile);

            SoftPlugLogger.Info("IhmParam " + fileName + " : OK");
            SoftPlugLogger.Info("IhmParam: SoftPlugDataDir=" + SoftPlugDataDir);
            SoftPlugLogger.Info("IhmParam: DefaultConfigName=" + DefaultConfigName);
            SoftPlugLogger.Info("IhmParam: DefaultMacAddress=" + DefaultMacAddress);
            SoftPlugLogger.Info("IhmParam: WebDefaultUrl=" + WebDefaultUrl);
            SoftPlugLogger.Info("IhmParam: WebSupportUrl=" + WebSupportUrl);
            SoftPlugLogger.Info("IhmParam: WebUpdateUrl=" + WebUpdateUrl);
            // The file names are read back from the logger rather than from the fields, so the log
            // shows the paths the logger actually holds.
            SoftPlugLogger.Info("IhmParam: InfoFile=" + SoftPlugLogger.GetInfoFile);
            SoftPlugLogger.Info("IhmParam: DebugFile=" + SoftPlugLogger.GetDebugFile);
            SoftPlugLogger.Info("IhmParam: DebugFlag=" + DebugFlag);
        }

        /// <summary>
        /// Charge chaque élément relatif aux paramètres Help
        /// </summary>
        /// <param name="_global"></param>
        /// <returns></returns>
        private bool ReadParamHelp(XmlNode _global)
        {
            // Each known element overwrites its field, so when a name appears twice the last one
            // wins; other names are skipped.
            foreach (XmlNode _node in _global.ChildNodes)
            {
                // ----- Test if leaf
                if (_node.NodeType != XmlNodeType.Element || _node.ChildNodes.Count != 1 || _node.FirstChild.NodeType != XmlNodeType.Text)
                {
                    continue;
                }
                // Reached only for an element whose sole child is a text node; an empty element, a
                // CDATA value or nested markup was skipped above and keeps its default.
                string _name = _node.Name;
                // The text is stored as it is, without trimming.
                string _value = _node.FirstChild.Value;
                if (_name.Equals("WebDefaultUrl"))
                {
                    WebDefaultUrl = _value;
                    continue;
                }
                if (_name.Equals("WebSupportUrl"))
                {
                    WebSupportUrl = _value;
                    continue;
                }
                if (_name.Equals("WebUpdateUrl"))
                {
                    WebUpdateUrl = _value;
                    continue;
                }
            }
            return true;
        }
        /// <summary>
        /// Charge chaque élément relatif aux paramètres General
        /// </summary>
        /// <param name="_global"></param>
        /// <returns></returns>
        private bool ReadParamGeneral(XmlNode _global)
        {
            // Uses the same leaf rule as the Help reader; the configuration name chosen here is
            // joined to the data folder later by the constructor.
            foreach (XmlNode _node in _global.ChildNodes)
            {
                // ----- Test if leaf
                if (_node.NodeType != XmlNodeType.Element || _node.ChildNodes.Count != 1 || _node.FirstChild.NodeType != XmlNodeType.Text)
                {
                    continue;
                }
                string _name = _node.Name;
                string _value = _node.FirstChild.Value;
                if (_name.Equals("DefaultConfigName"))
                {
                    DefaultConfigName = _value;
                    continue;
                }
                if (_name.Equals("DefaultMacAddress"))
                {
                    DefaultMacAddress = _value;
                    continue;
                }
            }
            return true;
        }
        /// <summary>
        /// Charge chaque élément relatif aux paramètres Debug
        /// </summary>
        /// <param name="_global"></param>
        /// <returns></returns>
        private bool ReadParamDebug(XmlNode _global)
        {
            // Uses the same leaf rule as the other readers; the file names read here take effect
            // only when the constructor passes them to the logger.
            foreach (XmlNode _node in _global.ChildNodes)
            {
                // ----- Test if leaf
                if (_node.NodeType != XmlNodeType.Element || _node.ChildNodes.Count != 1 || _node.FirstChild.NodeType != XmlNodeType.Text)
                {
                    continue;
                }
                string _name = _node.Name;
                string _value = _node.FirstChild.Value;
                if (_name.Equals("DebugFlag"))
                {
                    // TryParse writes straight into the field: "2" gives 2, while "abc" or "1.5"
                    // resets it to 0, even if an earlier element had set it.
                    Int32.TryParse(_value, out DebugFlag);
                    continue;
                }
                if (_name.Equals("DebugFile"))
                {
                    // Only the name is stored here; the constructor puts the data folder in front
                    // of it before starting the logger.
                    DebugFile = _value;
                    continue;
                }
                if (_name.Equals("InfoFile"))
                {
                    InfoFile = _value;
                    continue;
                }
            }
            return true;
        }
    }
}
