// Stand-in for the Grasshopper editor (not the real Grasshopper): it loads the PigMent plug-in by reflection,
// as Grasshopper loads a .gha, opens a small sample document and shows it on a canvas.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Plugin;

namespace GrasshopperEditor
{
    public class EditorForm : Form
    {
        private EditorForm(GH_AssemblyLoader plugin)
        {
            Plugin = plugin;
            Text = "Grasshopper";
            ClientSize = new Size(900, 560);
            Canvas = new GH_Canvas { Dock = DockStyle.Fill };
            var menu = new MenuStrip();
            var exit = new ToolStripMenuItem("Exit");
            exit.Click += (s, e) => Close();
            menu.Items.Add(new ToolStripMenuItem("File", null, exit));
            // Edit, View and Help are empty menu headers here, whereas the real editor's menus
            // hold commands.
            foreach (var name in new[] { "Edit", "View", "Help" })
                menu.Items.Add(new ToolStripMenuItem(name));
            Controls.Add(Canvas);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        public GH_AssemblyLoader Plugin { get; }
        public GH_Canvas Canvas { get; }
        public GH_Document Document => Canvas.Document;

        /// <summary>Loads the plug-in (PigMent.dll beside this program unless a path is given), opens the sample
        /// document and raises Instances.CanvasCreated; the form is not shown yet.</summary>
        public static EditorForm Create(string pluginPath = null)
        {
            var plugin = GH_AssemblyLoader.Load(pluginPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PigMent.dll"));
            var doc = new GH_Document();
            Instances.DocumentServer.AddDocument(doc);
            var form = new EditorForm(plugin);
            form.Canvas.Document = doc;
            AddSampleObjects(doc, plugin);
            Instances.ActiveCanvas = form.Canvas;
            Instances.RaiseCanvasCreated(form.Canvas);
            return form;
        }

        private static void AddSampleObjects(GH_Document doc, GH_AssemblyLoader plugin)
        {
            var panel = new GH_Panel { NickName = "Notes" };
            var swatch = new GH_ColourSwatch();
            var gradient = new GH_GradientControl();
            var picker = plugin.CreateComponent("Quick Color Picker");
            var objects = new (IGH_DocumentObject Obj, PointF At)[]
            {
                (panel, new PointF(60, 70)), (swatch, new PointF(60, 170)), (gradient, new PointF(330, 70)), (picker, new PointF(600, 70))
            };
            foreach (var (obj, at) in objects)
            {
                obj.Attributes.Pivot = at;
                doc.AddObject(obj, false);
            }
            picker.ExpireSolution(true);
            AddGroup(doc, "IN Inputs", panel, swatch);
            AddGroup(doc, "OUT Results", gradient);
        }

        private static void AddGroup(GH_Document doc, string nickName, params IGH_DocumentObject[] members)
        {
            var group = new GH_Group { NickName = nickName };
            foreach (var member in members)
                group.AddObject(member.InstanceGuid);
            doc.AddObject(group, false);
        }

        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(Create(args.FirstOrDefault()));
        }
    }
}
