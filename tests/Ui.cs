using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Rules;
using PigmentsCore.Domains.Shortcut;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PigMent.Tests
{
    /// <summary>
    /// Drives the windows as a person would: answers modal boxes, finds controls by their text, reads menus.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Runs an action; each modal window that opens meanwhile is answered in turn (closed when no answer is left).
        /// Returns the text of each window: a message box's message, else its title.
        /// </summary>
        public static List<string> Run(Action action, params Action<Form>[] answers)
        {
            var texts = new List<string>();
            var queue = new Queue<Action<Form>>(answers);
            // Windows already open before the action are never answered.
            var known = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            // A WinForms timer ticks on the UI thread, even inside a modal window's loop. That
            // lets it answer boxes while action() is blocked showing them.
            using var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The newest modal, visible window not yet seen.
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !known.Contains(f));
                if (form == null) return;
                // Each window is recorded and answered once.
                known.Add(form);
                // A message box's text is read from a private field. A window without that field
                // gives its title instead.
                texts.Add(form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string ?? form.Text);
                (queue.Count > 0 ? queue.Dequeue() : Reply(DialogResult.Cancel))(form);
            };
            timer.Start();
            action();
            // Runs messages posted during the action before the texts are returned.
            Application.DoEvents();
            return texts;
        }

        /// <summary>Answers a message box (Yes, No, OK) or closes a dialog.</summary>
        public static Action<Form> Reply(DialogResult result) => form => form.DialogResult = result;

        /// <summary>Answers a file dialog with a path, as typed into its file name box.</summary>
        public static Action<Form> File(string path) => form =>
        {
            // The file name box is the dialog's editable drop down.
            All<ComboBox>(form).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            All<Button>(form).First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
        };

        /// <summary>Fills a window's text boxes in order, then presses a button.</summary>
        public static Action<Form> Fill(string button, params string[] texts) => form =>
        {
            var boxes = All<TextBox>(form).ToList();
            // Boxes are filled in tree order; more texts than boxes throws.
            for (var i = 0; i < texts.Length; i++) boxes[i].Text = texts[i];
            Button(form, button).PerformClick();
        };

        /// <summary>Answers a colour dialog: types red, green and blue into its boxes (after hue, sat, bri; a key press first, or Mono ignores the text), then presses OK.</summary>
        public static Action<Form> Rgb(int r, int g, int b) => form =>
        {
            // The first three boxes are hue, saturation and brightness.
            var boxes = All<TextBox>(form).Skip(3).ToList();
            var values = new[] { r, g, b };
            for (var i = 0; i < 3; i++)
            {
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(boxes[i], new object[] { new KeyPressEventArgs('0') });
                boxes[i].Text = values[i].ToString();
            }
            Button(form, "OK").PerformClick();
        };

        /// <summary>The WinForms control behind an Eto control.</summary>
        public static Control Win(Eto.Forms.Control control) => (Control)control.ControlObject;

        public static IEnumerable<T> All<T>(Control root) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                // Depth-first with each parent before its children. Index-based lookups such as
                // Swatches and Positions rely on this order.
                if (child is T match) yield return match;
                foreach (var inner in All<T>(child)) yield return inner;
            }
        }

        public static Button Button(Control root, string text) => All<Button>(root).First(b => b.Text == text);

        public static Button Button(Eto.Forms.Control root, string text) => Button(Win(root), text);

        /// <summary>The colour a control paints at the middle of a rectangle of it.</summary>
        public static System.Drawing.Color Pixel(Control control, System.Drawing.Rectangle at)
        {
            using var bitmap = new System.Drawing.Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, control.Width, control.Height));
            // Integer halves round down: a 5-wide rectangle at x 10 reads x 12.
            return bitmap.GetPixel(at.X + at.Width / 2, at.Y + at.Height / 2);
        }

        /// <summary>The context menu that is showing now.</summary>
        public static ContextMenuStrip ShownMenu()
        {
            // This reads a private static list of weak references. Collected entries give null
            // targets, which OfType drops.
            var strips = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return strips.Select(w => w.Target).OfType<ContextMenuStrip>().LastOrDefault(m => m.Visible);
        }

        public static ToolStripMenuItem Item(ToolStripItemCollection items, string text) => items.OfType<ToolStripMenuItem>().First(i => i.Text == text);

        /// <summary>Points the config folder at a new empty folder and reloads every store and setting from it.</summary>
        public static string FreshConfig()
        {
            // A new folder on every call, so no test sees another's files.
            var folder = Path.Combine(Path.GetTempPath(), "pigment-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Must be set before the refreshes below, which read from this folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            ColorStore.Instance.RefreshAllLibsFromFile();
            // Gives Ui.Color an active library to return to.
            ColorStore.Instance.LoadLibrary("DefaultColorLib");
            GradientStore.Instance.RefreshAllLibsFromFile();
            RuleStore.Instance.RefreshFromFile();
            ShortcutStore.Instance.RefreshFromFile();
            var settings = UserSettings.Instance;
            // UserSettings is not reloaded here, so every setting is set back to its starting
            // value.
            settings.SetDefaultGroupLib("DefaultColorLib");
            settings.SetDefaultPanelLib("DefaultColorLib");
            settings.SetDefaultSwatchLib("DefaultColorLib");
            settings.SetDefaultGradientLib("DefaultGradientLib");
            settings.SetZeroTransparencyForPanels(false);
            settings.SetZeroTransparencyForSwatches(false);
            settings.SetShortcutsEnabled(true);
            return folder;
        }

        /// <summary>Saves a color in a library (made when missing) of the color store.</summary>
        public static ColorData Color(string library, string name, int r, int g, int b, int a = 255)
        {
            if (!ColorStore.Instance.LibraryExists(library)) ColorStore.Instance.CreateLibrary(library);
            // The caller's loaded library is restored after saving, so saving elsewhere does not
            // switch it.
            var active = ColorStore.Instance.ActiveLibraryName;
            ColorStore.Instance.LoadLibrary(library);
            var color = new ColorData { Name = name, R = r, G = g, B = b, A = a };
            ColorStore.Instance.SaveColor(name, color);
            ColorStore.Instance.LoadLibrary(active);
            return color;
        }
    }

    /// <summary>
    /// A Manager tab in a window of its own, on an empty config folder.
    /// </summary>
    public abstract class PanelTest : IDisposable
    {
        protected readonly string _folder = Ui.FreshConfig();
        /// <summary>
        /// The preview's width, and so X(), depend on this size.
        /// </summary>
        protected readonly Form _form = new Form { ClientSize = new System.Drawing.Size(700, 1000) };
        protected Control _view;

        public void Dispose() => _form.Dispose();

        protected void Open(Eto.Forms.Control panel)
        {
            _view = Ui.Win(panel);
            _view.Dock = DockStyle.Fill;
            _form.Controls.Add(_view);
            // Showing and pumping messages lays out the controls, so their sizes are real before
            // tests read them.
            _form.Show();
            Application.DoEvents();
        }

        protected void Click(string button) => Ui.Button(_view, button).PerformClick();

        protected List<string> Run(string button, params Action<Form>[] answers) => Ui.Run(() => Click(button), answers);
    }
}
