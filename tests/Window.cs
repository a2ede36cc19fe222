using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorroTo;
using Message = LorroTo.Message;
using SoftPlugMib;

namespace Tests
{
    /// <summary>
    /// The program's main window, started from a data folder of its own as the program starts,
    /// and the hands that work it: tree, menus, fields and buttons found by their names. Every
    /// message box is answered OK (not the upgrade's progress popup, which the upgrade closes);
    /// Message.Last tells what the user was told.
    /// </summary>
    public sealed class Window : IDisposable
    {
        /// <summary>A config: one segment, two NetPlugs, a PC, a Wi-Fi access point and a camera.</summary>
        public static string Config()
        {
            return "<SoftPlug><Global><SaveAuto>False</SaveAuto><Interface>" + TestNetwork.Here + "</Interface></Global>" +
                "<Segments><Segment><Name>Maison</Name><Type>HomePlug14M85M</Type><NEKa>MaisonSecret</NEKa><NetPlugs>" +
                "<NetPlug><Name>Salon</Name><Mac>00B052000001</Mac><Type>CPL85M</Type><Stations>" +
                "<Station><Name>PC salon</Name><Mac>0016D3000011</Mac><Type>PC</Type></Station>" +
                "<Station><Name>Borne</Name><Mac>0016D3000012</Mac><Type>LEAWIFI1</Type><IpDhcp>True</IpDhcp><WifiSsid>maison</WifiSsid></Station>" +
                "</Stations></NetPlug>" +
                "<NetPlug><Name>Bureau</Name><Mac>00B052000002</Mac><Type>CPL85M</Type><Stations>" +
                "<Station><Name>Camera</Name><Mac>0016D3000021</Mac><Type>LEAVIDEO1</Type><IpDhcp>True</IpDhcp></Station>" +
                "</Stations></NetPlug></NetPlugs></Segment></Segments></SoftPlug>";
        }

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "lorroto-" + Guid.NewGuid());
        public readonly MainForm Form;
        readonly string cwd = Environment.CurrentDirectory;
        readonly Timer answer = new Timer();
        /// <summary>How many message boxes were answered.</summary>
        public int Answered;

        /// <summary>Starts the window on this config (null: no file).</summary>
        public Window(string _config)
        {
            Directory.CreateDirectory(Dir);
            if (_config != null)
                File.WriteAllText(ConfigFile, _config);
            Environment.CurrentDirectory = Dir;
            Mib.Reset();
            // Without a file no interface is named: never this machine's own.
            SoftPlug.Config.LanIf = "none";
            Message.Last = null;
            answer.Interval = 100;
            answer.Tick += delegate
            {
                foreach (System.Windows.Forms.Form f in Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
                    if (f.Modal && !(f is IhmProgressPopup))
                    {
                        f.DialogResult = DialogResult.OK;
                        Answered++;
                    }
            };
            answer.Start();
            Form = new MainForm();
            Form.Show();
            Application.DoEvents();
        }

        public string ConfigFile { get { return Path.Combine(Dir, "SoftPlug.xml"); } }

        public string Text(string _key) { return Form.RM.GetString(_key); }

        /// <summary>The program's string table, as MainForm.RM reads it.</summary>
        public static readonly System.Resources.ResourceManager Strings =
            new System.Resources.ResourceManager("Main.Resources.SoftPlug", typeof(MainForm).Assembly);

        public T Find<T>(string _name) where T : Control { return (T)Form.Controls.Find(_name, true)[0]; }

        public TreeView Tree { get { return Find<TreeView>("IhmTree"); } }

        /// <summary>The tree node showing this text, or null.</summary>
        public TreeNode Node(string _text)
        {
            return All(Tree.Nodes).FirstOrDefault(n => n.Text == _text);
        }

        static System.Collections.Generic.IEnumerable<TreeNode> All(TreeNodeCollection _nodes)
        {
            foreach (TreeNode n in _nodes)
            {
                yield return n;
                foreach (TreeNode c in All(n.Nodes))
                    yield return c;
            }
        }

        /// <summary>Chooses a node, then an entry of its context menu (IhmMenu&lt;panel&gt;&lt;entry&gt;).</summary>
        public void Menu(string _node, string _entry, string _panel = "Station")
        {
            Tree.SelectedNode = Node(_node);
            ToolStripItem item = Tree.ContextMenuStrip.Items["IhmMenu" + _panel + _entry];
            if (!item.Available)
                throw new InvalidOperationException(_entry + " is not offered on " + _node);
            item.PerformClick();
            Application.DoEvents();
        }

        /// <summary>An entry of the main menu.</summary>
        public void MainMenu(string _name)
        {
            foreach (ToolStripMenuItem menu in Find<MenuStrip>("IhmMenu").Items)
                if (menu.DropDownItems.ContainsKey(_name))
                    menu.DropDownItems[_name].PerformClick();
            Application.DoEvents();
        }

        public void Type(string _name, string _text) { Find<TextBox>(_name).Text = _text; }

        public void Ok(string _panel = "Station")
        {
            Find<Button>("Ihm" + _panel + "OK").PerformClick();
            Application.DoEvents();
        }

        /// <summary>Lets the window's timer run for this long.</summary>
        public void Wait(int _ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(_ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            ProgramRun.Quiet();
            answer.Dispose();
            Environment.CurrentDirectory = cwd;
            Directory.Delete(Dir, true);
        }
    }
}
