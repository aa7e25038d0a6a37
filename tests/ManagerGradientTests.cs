/*
 * Drives the Manager's Gradient tab in a window: the stop editor with its preview bar, saving by
 * name, the preset list, gradient libraries, and export and import. Results are checked in the
 * GradientStore singleton and on screen. Controls are found by hint label, button text, flat
 * style, and the one focusable panel. Mouse and key input reaches the preview by invoking
 * Control's protected On… methods through reflection and then pumping messages. X, Bar and Handles
 * give preview coordinates that follow the panel's width. Dialogs are answered by actions passed
 * to Run, with Later used for a dialog that itself opens a message box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PigMent.Ui.Panels;
using PigmentsCore.Domains.Colors;
using Xunit;

namespace PigMent.Tests
{
    /// <summary>
    /// The Manager's Gradient tab: the gradient editor, save, presets, libraries, import / export.
    /// </summary>
    public class ManagerGradientTests : PanelTest
    {
        /// <summary>
        /// The single shared instance, read directly so that assertions see what the panel stored.
        /// </summary>
        private static GradientStore Store => GradientStore.Instance;

        /// <summary>Opens the tab as the Manager does, on the data saved so far.</summary>
        private void Open() => Open(new GradientPanel());

        private TextBox SaveName => Ui.All<TextBox>(_view).First(t => t.Controls.OfType<Label>().Any(l => l.Text == "Enter gradient name..."));

        /// <summary>
        /// The name is set first because Save Gradient reads the box when clicked.
        /// </summary>
        private void Save(string name)
        {
            SaveName.Text = name;
            Click("Save Gradient");
        }

        /// <summary>
        /// Single throws unless the tab has exactly one drop down.
        /// </summary>
        private ComboBox Library => Ui.All<ComboBox>(_view).Single();

        /// <summary>
        /// True when any label shows exactly this text; this is how preset names and the empty-list
        /// note are detected.
        /// </summary>
        private bool Shows(string text) => Ui.All<Label>(_view).Any(l => l.Text == text);

        /// <summary>The editor's stop rows: position (percent) and colour.</summary>
        private double[] Positions => Ui.All<NumericUpDown>(_view).Select(n => (double)n.Value).ToArray();

        /// <summary>
        /// Flat buttons are taken as the stops' colour swatches, in row order, read as their back
        /// colours.
        /// </summary>
        private Color[] Swatches => Ui.All<Button>(_view).Where(b => b.FlatStyle == FlatStyle.Flat).Select(b => b.BackColor).ToArray();

        /// <summary>The preview bar: the one panel of the tab that takes the keyboard.</summary>
        private Control Preview => Ui.All<Panel>(_view).Single(p => p.TabStop);

        private static void Raise(Control control, string name, EventArgs args)
        {
            // Protected handlers such as OnMouseDown can't be called from outside, so they are
            // looked up on Control by name and invoked. The call dispatches to the panel's
            // overrides just as real input would.
            typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
            // DoEvents lets queued repaints and posted work run before the test reads any result.
            Application.DoEvents();
        }

        /// <summary>An answer given once the window is idle, so that a box it opens can be answered too; then a button closes the window.</summary>
        private static Action<Form> Later(Action<Form> answer, string close) => form => form.BeginInvoke(new Action(() =>
        {
            // This runs from BeginInvoke, so a box the answer opens appears once the dialog's
            // message loop is running; afterwards the button named by close dismisses the window.
            answer(form);
            Ui.Button(form, close).PerformClick();
        }));

        /// <summary>
        /// A single left click at (x, y) with no wheel delta.
        /// </summary>
        private static MouseEventArgs At(int x, int y) => new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);

        /// <summary>The y of the preview's colour bar and of its row of handles below.</summary>
        private const int Bar = 20, Handles = 60;

        /// <summary>The x of position t on the preview bar (8 px margin each side).</summary>
        private int X(double t) => (int)Math.Round(8 + t * (Preview.Width - 16));

        private void ClickPreset(string name)
        {
            var label = Ui.All<Label>(_view).First(l => l.Text == name);
            // The press goes to the first child of the label's parent, taken as the preset's
            // clickable surface, at (10, 10) inside it.
            Raise(label.Parent.Controls[0], "OnMouseDown", At(10, 10));
        }

        private static ColorGradient Gradient(string name, params (double At, int R, int G, int B)[] stops)
        {
            // Builds opaque stops and saves them straight through the store, skipping the UI, into
            // whichever library is active at the time.
            var gradient = new ColorGradient { Name = name };
            foreach (var s in stops) gradient.AddStop(new ColorData { R = s.R, G = s.G, B = s.B, A = 255 }, s.At);
            Store.SaveGradient(name, gradient);
            return gradient;
        }

        [Fact]
        public void SaveGradient_StoresTheEditedGradient_AndShowsItAsAPreset()
        {
            Open();
            // A fresh editor holds two stops; adding one gives positions 0, 0.5 and 1, with reds
            // 255, 128 and 54 as asserted below.
            Click("+ Add Color Stop");
            Save("Dawn");

            var saved = Store.GetAllGradients()["Dawn"];
            Assert.Equal(new[] { 0, 0.5, 1 }, saved.GradientParams);
            Assert.Equal(new[] { 255, 128, 54 }, saved.Colors.Select(c => c.R));
            Assert.True(Shows("Dawn"));
            Assert.Contains("\"Dawn\"", File.ReadAllText(Path.Combine(_folder, "PigMent", "GradientLibraries.json")));
        }

        [Fact]
        public void SaveGradient_WarnsOnAnEmptyName_AndAsksBeforeOverwriting()
        {
            Open();
            Assert.Equal(new[] { "Please enter a gradient name." }, Run("Save Gradient"));
            Save("Dawn");
            // The stop added after saving is what tells the answers apart: 2 colours remain after
            // No, 3 after Yes.
            Click("+ Add Color Stop");

            SaveName.Text = "Dawn";
            Assert.Equal(new[] { "A gradient named 'Dawn' already exists. Overwrite it?" }, Run("Save Gradient", Ui.Reply(DialogResult.No)));
            Assert.Equal(2, Store.GetAllGradients()["Dawn"].Colors.Count);
            Run("Save Gradient", Ui.Reply(DialogResult.Yes));
            Assert.Equal(3, Store.GetAllGradients()["Dawn"].Colors.Count);
        }

        [Fact]
        public void Editor_ClickOnThePreviewAddsAStop_ReverseMirrors_AndDeleteRemoves()
        {
            Open();
            // A click on the colour bar a quarter of the way across inserts a stop at 25 %,
            // coloured from the gradient at that point.
            Raise(Preview, "OnMouseDown", At(X(0.25), Bar));
            Assert.Equal(new[] { 0d, 25, 100 }, Positions.Select(p => Math.Round(p)));
            Assert.Equal(Color.FromArgb(205, 121, 124), Swatches[1]);

            // Reverse mirrors positions (100 − 25 = 75) and reverses the swatch order.
            Click("+ Reverse Color");
            Assert.Equal(new[] { 0d, 75, 100 }, Positions.Select(p => Math.Round(p)));
            Assert.Equal(new[] { Color.FromArgb(54, 209, 220), Color.FromArgb(205, 121, 124), Color.FromArgb(255, 92, 92) }, Swatches);

            // The second ✕ belongs to the middle stop, leaving only the two ends.
            Ui.All<Button>(_view).Where(b => b.Text == "✕").ElementAt(1).PerformClick();
            Assert.Equal(new[] { 0d, 100 }, Positions);
            Assert.Equal(new[] { Color.FromArgb(54, 209, 220), Color.FromArgb(255, 92, 92) }, Swatches);

            // Clicking the bar at the middle adds a stop. Pressing the handle row there selects
            // it, and Delete removes it, so Two saves only the end stops.
            Raise(Preview, "OnMouseDown", At(X(0.5), Bar));
            Raise(Preview, "OnMouseDown", At(X(0.5), Handles));
            Raise(Preview, "OnMouseUp", At(X(0.5), Handles));
            Raise(Preview, "OnKeyDown", new KeyEventArgs(Keys.Delete));
            Save("Two");
            Assert.Equal(new[] { 0d, 1 }, Store.GetAllGradients()["Two"].GradientParams);
        }

        [Fact]
        public void Editor_DragAndArrowKeysMoveStops_AStopsColourAndLinearAreEdited()
        {
            Open();
            Click("+ Add Color Stop");
            // Pressing the added stop's handle at 0.5, dragging to 0.3 and releasing moves the
            // stop. The assertions expect 0.305 afterwards, so one Right press moves it 0.5 %.
            Raise(Preview, "OnMouseDown", At(X(0.5), Handles));
            Raise(Preview, "OnMouseMove", At(X(0.3), Handles));
            Raise(Preview, "OnMouseUp", At(X(0.3), Handles));
            Raise(Preview, "OnKeyDown", new KeyEventArgs(Keys.Right));
            // The first swatch is recoloured to 1, 2, 3.
            Ui.Run(() => Ui.All<Button>(_view).First(b => b.FlatStyle == FlatStyle.Flat).PerformClick(), Ui.Rgb(1, 2, 3));
            // Unchecking Linear Gradient saves LinearInterpolation as false.
            Ui.All<CheckBox>(_view).Single(c => c.Text == "Linear Gradient").Checked = false;
            Save("Moved");

            var saved = Store.GetAllGradients()["Moved"];
            // The tolerance allows for pixel rounding in X during the drag.
            Assert.Equal(0.305, saved.GradientParams[1], 0.002);
            Assert.Equal(30.5, Positions[1], 0.2);
            Assert.Equal((1, 2, 3), (saved.Colors[0].R, saved.Colors[0].G, saved.Colors[0].B));
            Assert.False(saved.LinearInterpolation);
        }

        [Fact]
        public void Presets_ClickLoadsIntoTheEditor_RemoveSelectedAndClearAllDelete()
        {
            Gradient("Fire", (0, 255, 0, 0), (0.5, 255, 255, 0), (1, 0, 0, 255));
            Gradient("Ice", (0, 200, 200, 255), (1, 255, 255, 255));
            Open();
            var remove = Ui.Button(_view, "Remove Selected");
            // Remove Selected stays disabled until a preset is chosen.
            Assert.False(remove.Enabled);

            ClickPreset("Fire");
            Assert.Equal(new[] { 0d, 50, 100 }, Positions);
            Assert.Equal(Color.FromArgb(255, 255, 0), Swatches[1]);
            // Editing after loading a preset leaves the stored one untouched, still with three
            // colours.
            Click("+ Add Color Stop");
            Assert.Equal(3, Store.GetAllGradients()["Fire"].Colors.Count);

            Assert.Equal(new[] { "Delete gradient 'Fire'?" }, Run("Remove Selected", Ui.Reply(DialogResult.Yes)));
            Assert.Equal(new[] { "Ice" }, Store.GetAllGradients().Keys);
            Assert.False(Shows("Fire"));
            Assert.False(remove.Enabled);

            // Clearing asks first and then reports; with nothing left, it only says so.
            Assert.Equal("All gradients cleared.", Run("Clear All", Ui.Reply(DialogResult.Yes), Ui.Reply(DialogResult.OK)).Last());
            Assert.Empty(Store.GetAllGradients());
            Assert.True(Shows("No gradients saved"));
            Assert.Equal(new[] { "No gradients to clear." }, Run("Clear All"));
        }

        [Fact]
        public void Libraries_NewAndDelete_ExceptTheDefault()
        {
            Open();
            Assert.Equal(new[] { "The default gradient library cannot be deleted." }, Run("Delete Library"));

            // New Library takes its name in a dialog and makes the new library active, so Sun is
            // saved into Warm.
            Run("New Library", Ui.Fill("Create", "Warm"));
            Assert.Equal("Warm", Library.Text);
            Save("Sun");
            Assert.True(Store.GetAllLibraries()["Warm"].ContainsKey("Sun"));
            // A second Warm is refused. Later lets that refusal box be answered with OK before
            // Cancel closes the dialog, and the refusal appears among the messages.
            Assert.Contains("A library with this name already exists.", Run("New Library", Later(Ui.Fill("Create", "Warm"), "Cancel"), Ui.Reply(DialogResult.OK)));

            Run("Delete Library", Ui.Reply(DialogResult.Yes));
            Assert.False(Store.GradientLibraryExists("Warm"));
            // Deleting falls back to the default library, and Sun disappears with Warm.
            Assert.Equal("DefaultGradientLib", Library.Text);
            Assert.False(Shows("Sun"));
        }

        [Fact]
        public void ExportThenImport_RestoresTheLibrary_AfterTheOverwriteQuestion()
        {
            // Warm is made active around the Gradient call so Fire lands in it; the default is
            // then made active again so the tab opens on it.
            Store.CreateGradientLibrary("Warm");
            Store.LoadGradientLibrary("Warm");
            var fire = Gradient("Fire", (0, 255, 0, 0), (0.4, 255, 255, 0), (1, 0, 0, 255));
            Store.LoadGradientLibrary("DefaultGradientLib");
            Open();
            Library.SelectedIndex = Library.FindStringExact("Warm");
            Assert.True(Shows("Fire"));
            var file = Path.Combine(_folder, "warm.json");
            Assert.Equal("Gradient library exported successfully.", Run("Export", Ui.File(file), Ui.Reply(DialogResult.OK)).Last());

            // Extra goes into Warm, which is active since the drop down choice. No keeps it, while
            // Yes replaces Warm whole and leaves only Fire.
            Gradient("Extra", (0, 0, 0, 0), (1, 9, 9, 9));
            Assert.Equal("Library 'Warm' already exists. Overwrite?", Run("Import", Ui.File(file), Ui.Reply(DialogResult.No)).Last());
            Assert.True(Store.HasGradient("Extra"));

            Assert.Equal("Gradient library imported successfully.", Run("Import", Ui.File(file), Ui.Reply(DialogResult.Yes), Ui.Reply(DialogResult.OK)).Last());
            var back = Store.GetAllLibraries()["Warm"];
            Assert.Equal(new[] { "Fire" }, back.Keys);
            // Fire's positions 0, 0.4, 1 and its colours survive the round trip through the file.
            Assert.Equal(fire.GradientParams, back["Fire"].GradientParams);
            Assert.Equal(fire.Colors.Select(c => (c.R, c.G, c.B)), back["Fire"].Colors.Select(c => (c.R, c.G, c.B)));
            Assert.Equal("Warm", Library.Text);
        }
    }
}
