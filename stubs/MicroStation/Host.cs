// Stand-in for the MicroStation host program: a small shell that opens a design file, loads add-ins
// as MicroStation does (mdl load: the [AddIn] class through its (IntPtr) constructor, Run, and the
// key-in table embedded as commands.xml) and runs key-ins.
//   mono MicroStation.exe <design file> [<key-in script>]
// Built-in key-ins: mdl load <dll> (a relative path is also looked for beside the host), xy=x,y[,z] (a data point in master units), reset,
// view <n> (the view that takes the next data points), model active <name>, model setdefault <name> (does not activate it), exit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.WinForms;

namespace StandInHost
{
    public static class Host
    {
        public static readonly List<string> Messages = new List<string>();
        public static string Prompt { get; private set; }
        public static DgnFile ActiveFile { get { return StandIn.ActiveFile; } }
        public static DgnTool ActiveTool { get { return StandIn.ActiveTool; } }
        public static event Action Changed = delegate { };
        static readonly Dictionary<string, MethodInfo> keyins = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int SetLevelDisplayFn(IntPtr modelRef, int view, int level, int on);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate uint UpdateSingleFn(int view);
        [DllImport("stdmdlbltin.dll")] static extern void standin_set_level_display(SetLevelDisplayFn fn);
        [DllImport("ustation.dll")] static extern void standin_update_single(UpdateSingleFn fn);
        static readonly SetLevelDisplayFn setLevelDisplay = SetLevelDisplay;
        static readonly UpdateSingleFn updateSingle = v => { Changed(); return 0; };

        static Host()
        {
            StandIn.OnMessage = m => { Console.WriteLine("Message: " + m); Messages.Add(m); Changed(); };
            StandIn.OnPrompt = p => { Console.WriteLine("Prompt: " + p); Prompt = p; Changed(); };
            StandIn.KeyinHandler = Keyin;
            standin_set_level_display(setLevelDisplay);
            standin_update_single(updateSingle);
        }

        /// <summary>Turns a level on or off in a view, for a model or an attachment (mdlView_setLevelDisplay).</summary>
        static int SetLevelDisplay(IntPtr modelRef, int viewNumber, int level, int on)
        {
            var view = ActiveFile.View(viewNumber);
            if (view == null) return -1;
            var off = view.OffFor(DgnModelRef.FromNative(modelRef).ViewKey);
            if (on != 0) off.Remove(level); else off.Add(level);
            return 0;
        }

        /// <summary>Writes the active file back, then opens another one.</summary>
        public static void Open(string path)
        {
            Close();
            StandIn.ActiveFile = DgnFile.Load(path);
            Changed();
        }

        public static void Close()
        {
            if (StandIn.ActiveTool != null) StandIn.ActiveTool.End();
            if (ActiveFile != null) ActiveFile.Save(ActiveFile.GetFileName());
        }

        /// <summary>Loads an add-in: creates its [AddIn] class, calls Run and reads its key-in table.</summary>
        public static void LoadAddIn(string path)
        {
            if (!File.Exists(path)) path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            var asm = Assembly.LoadFrom(path);
            var type = asm.GetTypes().First(t => t.GetCustomAttributes(typeof(AddInAttribute), false).Length > 0);
            // The constructor is given IntPtr.Zero, whereas MicroStation passes the non-zero
            // descriptor of the loaded application, so add-in code that reads that handle sees a
            // null pointer here.
            var addIn = (AddIn)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { IntPtr.Zero }, null);
            addIn.Start(new[] { path });
            var table = asm.GetManifestResourceNames().First(n => n.EndsWith("commands.xml", StringComparison.OrdinalIgnoreCase));
            foreach (var h in XElement.Load(asm.GetManifestResourceStream(table)).Descendants().Where(e => e.Name.LocalName == "KeyinHandler"))
            {
                string f = (string)h.Attribute("Function");
                int dot = f.LastIndexOf('.');
                keyins[(string)h.Attribute("Keyin")] = asm.GetType(f.Substring(0, dot), true).GetMethod(f.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            }
        }

        /// <summary>Runs one key-in; false when nothing knows it.</summary>
        public static bool Keyin(string line)
        {
            line = line.Trim();
            Console.WriteLine("Keyin: " + line);
            string lower = line.ToLowerInvariant();
            if (lower.StartsWith("mdl load ")) LoadAddIn(line.Substring(9).Trim());
            else if (lower.StartsWith("xy="))
            {
                var n = line.Substring(3).Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                double uor = ActiveFile.Uor;
                var o = ActiveFile.GlobalOrigin;
                var p = new DPoint3d(n[0] * uor + o.X, n[1] * uor + o.Y, (n.Length > 2 ? n[2] : 0) * uor + o.Z);
                if (ActiveTool != null) ActiveTool.DataPoint(new DgnButtonEvent { Point = p, Viewport = Session.GetActiveViewport() });
            }
            else if (lower == "reset") { if (ActiveTool != null) ActiveTool.Reset(new DgnButtonEvent { Viewport = Session.GetActiveViewport() }); }
            else if (lower.StartsWith("view ")) ActiveFile.ActiveView = int.Parse(line.Substring(5).Trim());
            else if (lower.StartsWith("model active ")) ActiveFile.ActiveModelName = ActiveFile.Models.First(m => m.ModelName.Equals(line.Substring(13).Trim(), StringComparison.OrdinalIgnoreCase)).ModelName;
            else if (lower.StartsWith("model setdefault ")) ActiveFile.Models.First(m => m.ModelName.Equals(line.Substring(17).Trim(), StringComparison.OrdinalIgnoreCase)); // the stand-in keeps no default model
            else if (lower == "exit") { Close(); StandIn.ActiveFile = null; Application.Exit(); return true; }
            else
            {
                var k = keyins.Keys.Where(x => lower == x.ToLowerInvariant() || lower.StartsWith(x.ToLowerInvariant() + " ")).OrderByDescending(x => x.Length).FirstOrDefault();
                if (k == null)
                {
                    StandIn.OnMessage("Okänt kommando: " + line);
                    return false;
                }
                try
                {
                    keyins[k].Invoke(null, new object[] { line.Substring(k.Length).Trim() });
                }
                catch (TargetInvocationException e)
                {
                    StandIn.OnMessage(k + ": " + e.InnerException);
                }
            }
            Application.DoEvents();
            return true;
        }
    }

    /// <summary>The main window: key-in box, prompt and messages.</summary>
    class MainWindow : Form
    {
        readonly TextBox keyin = new TextBox { Dock = DockStyle.Top };
        readonly Label prompt = new Label { Dock = DockStyle.Top, Height = 22 };
        readonly ListBox messages = new ListBox { Dock = DockStyle.Fill };

        MainWindow(string file, Queue<string> script)
        {
            Text = "MicroStation (stand-in) - " + file;
            Size = new System.Drawing.Size(640, 400);
            Controls.Add(messages);
            Controls.Add(prompt);
            Controls.Add(keyin);
            Adapter.MainWindow = this;
            Host.Changed += () => { prompt.Text = Host.Prompt; if (messages.Items.Count != Host.Messages.Count) { messages.Items.Clear(); messages.Items.AddRange(Host.Messages.ToArray()); } };
            keyin.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { Host.Keyin(keyin.Text); keyin.Text = ""; } };
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) => { if (script.Count == 0) timer.Stop(); else Host.Keyin(script.Dequeue()); };
            Shown += (s, e) => timer.Start();
            FormClosed += (s, e) => { if (Host.ActiveFile != null) Host.Close(); };
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Host.Open(args[0]);
            var script = new Queue<string>(args.Length > 1 ? File.ReadAllLines(args[1]).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")) : new string[0]);
            Application.Run(new MainWindow(args[0], script));
        }
    }
}
