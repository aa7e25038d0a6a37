/*
 * Drives the colour-manager dialog that ColorManagerDialog.GetInstance hands out, and checks the
 * results in the singleton ColorStore, RuleStore and ShortcutStore. xUnit builds a new instance of
 * the class for each test, so every test starts on a fresh configuration folder from
 * Ui.FreshConfig, and Dispose releases the dialog after it. One test opens the screen modally and
 * drives it from the callback Ui.Run gives the form. The others show it non-modally and pass
 * Ui.Run the replies for each message box or file dialog a click raises. Assertions read the
 * stores afterwards, and the last test also reads the screen's own lists.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Rules;
using PigmentsCore.Domains.Shortcut;
using Xunit;

namespace PigMent.Tests
{
    /// <summary>The older colour-manager screen, opened by a caller, on the same stores as the Manager.</summary>
    public class ColorManagerDialogTests : IDisposable
    {
        /// <summary>
        /// Set per test before its body runs; the import test also writes its settings file into
        /// this folder.
        /// </summary>
        private readonly string _folder = Ui.FreshConfig();

        /// <summary>
        /// Runs after each test and releases the screen GetInstance handed out, so the tests do not
        /// drive one shared screen.
        /// </summary>
        public void Dispose() => ColorManagerDialog.ReleaseInstance();

        private static ColorStore Colors => ColorStore.Instance;

        /// <summary>Clicks a tab and gives its page.</summary>
        private static TabPage Page(Form form, string text)
        {
            // Single throws when no tab, or more than one, carries the text. The cast assumes the
            // page sits directly in a TabControl.
            var page = Ui.All<TabPage>(form).Single(p => p.Text == text);
            ((TabControl)page.Parent).SelectedTab = page;
            return page;
        }

        /// <summary>Shows the screen (not modal, so the test can drive it between boxes).</summary>
        private static Form Show()
        {
            var form = (Form)Ui.Win(ColorManagerDialog.GetInstance());
            form.Show();
            // Lets the form handle its pending messages, such as showing and layout, before the
            // test reads or clicks its controls.
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Column 1 holds the colour name; column 0 holds the swatch checked in the first test.
        /// Setting CurrentCell picks the row that "Delete Selected" acts on, and Single throws if
        /// the name is missing or doubled.
        /// </summary>
        private static void Row(DataGridView grid, string name) => grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[1].Value == name).Cells[1];

        [Fact]
        public void OpenedByACaller_SavesNamedColoursRulesAndShortcuts_InTheStores()
        {
            Ui.Run(() => ColorManagerDialog.GetInstance().ShowModal(), form =>
            {
                var colors = Page(form, "Named Colors");
                // The only button with empty text opens the colour choice, which is answered with
                // RGB 0, 128, 128.
                Ui.Run(Ui.All<Button>(colors).First(b => b.Text == "").PerformClick, Ui.Rgb(0, 128, 128));
                Ui.All<TextBox>(colors).Single().Text = "Teal";
                Ui.Button(colors, "Save Color").PerformClick();
                var grid = Ui.All<DataGridView>(colors).Single();
                // The swatch cell of row 0 must be painted in the picked colour, so the saved
                // colour reaches the grid as well as the store.
                Assert.Equal(System.Drawing.Color.FromArgb(0, 128, 128).ToArgb(), Ui.Pixel(grid, grid.GetCellDisplayRectangle(0, 0, false)).ToArgb());

                var rules = Page(form, "Auto Color Rules");
                Ui.All<TextBox>(rules).Single().Text = "IN";
                Pick.Color(rules, "Select Color...", "Teal");
                Ui.Button(rules, "Add Rule").PerformClick();

                var shortcuts = Page(form, "Shortcuts");
                Pick.Item(shortcuts, "F7");
                Pick.Color(shortcuts, "Select Color...", "Teal");
                Ui.Button(shortcuts, "Assign Shortcut").PerformClick();
                Ui.Button(form, "Close").PerformClick();
            });

            // Exactly one colour is stored, and it has full alpha 255 although only RGB was
            // picked.
            Assert.Equal((0, 128, 128, 255), Colors.GetAllColors().Values.Select(c => (c.R, c.G, c.B, c.A)).Single());
            var rule = RuleStore.Instance.GetAll().Single();
            // The rule records the library "DefaultColorLib" though the test never chose one, and
            // a new rule starts enabled.
            Assert.Equal(("IN", "Teal", "DefaultColorLib", true), (rule.Prefix, rule.ColorName, rule.Library, rule.IsEnabled));
            // The F7 shortcut resolves to the very colour stored under "Teal".
            Assert.Equal(Colors.GetAllColors()["Teal"].ToDrawingColor(), ShortcutStore.Instance.GetColorByShortcut("F7").ToDrawingColor());
        }

        [Fact]
        public void DeletingAColour_WarnsNamingTheRulesAndShortcutsThatUseIt()
        {
            Ui.Color("DefaultColorLib", "Red", 255, 0, 0);
            Ui.Color("DefaultColorLib", "Blue", 0, 0, 255);
            RuleStore.Instance.AddOrUpdate("IN", "Red", "DefaultColorLib", true);
            ShortcutStore.Instance.Set("F7", new ColorData { Name = "Red" }, "DefaultColorLib");
            var colors = Page(Show(), "Named Colors");
            var grid = Ui.All<DataGridView>(colors).Single();
            var delete = Ui.Button(colors, "Delete Selected");

            Row(grid, "Red");
            // Answering No keeps Red. The warning names every user of the colour: rule prefix IN
            // and shortcut F7.
            var boxes = Ui.Run(delete.PerformClick, Ui.Reply(DialogResult.No));
            Assert.Equal(new[] { "The color 'Red' is used by rule 'IN', shortcut F7. Are you sure you want to delete it?" }, boxes);
            Row(grid, "Blue");
            // Blue is used by nothing, so only the plain question appears; answering Yes deletes
            // it.
            boxes = Ui.Run(delete.PerformClick, Ui.Reply(DialogResult.Yes));
            Assert.Equal(new[] { "Are you sure you want to delete the color 'Blue'?" }, boxes);

            // Both the store and the grid are left with Red alone, so the grid is refreshed after
            // a delete.
            Assert.Equal(new[] { "Red" }, Colors.GetAllColors().Keys);
            Assert.Equal(new[] { "Red" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value));
        }

        [Fact]
        public void ImportSettings_ReplacesColoursRulesAndShortcuts_OnceTheUserAgrees()
        {
            Ui.Color("DefaultColorLib", "Red", 255, 0, 0);
            Ui.Color("Mine", "Teal", 0, 128, 128);
            RuleStore.Instance.AddOrUpdate("IN", "Red", "DefaultColorLib", true);
            ShortcutStore.Instance.Set("F7", new ColorData { Name = "Red" }, "DefaultColorLib");
            var file = Path.Combine(_folder, "settings.json");
            var form = Show();
            var page = Page(form, "Import/Export");
            // Snapshot exported here: DefaultColorLib with Red, library Mine with Teal, rule IN
            // and shortcut F7.
            Ui.Run(Ui.Button(page, "Export Settings...").PerformClick, Ui.File(file));
            // Changes made after the export: a new library Extra, Blue in DefaultColorLib, rule
            // OUT, F7 removed and F8 added.
            Ui.Color("Extra", "Blue", 0, 0, 255);
            Ui.Color("DefaultColorLib", "Blue", 0, 0, 255);
            RuleStore.Instance.AddOrUpdate("OUT", "Blue", "DefaultColorLib", true);
            ShortcutStore.Instance.Remove("F7");
            ShortcutStore.Instance.Set("F8", new ColorData { Name = "Blue" }, "DefaultColorLib");

            var import = Ui.Button(page, "Import Settings...");
            // Declining the import's question must leave everything as it is, so F8 is still the
            // only shortcut.
            Ui.Run(import.PerformClick, Ui.File(file), Ui.Reply(DialogResult.No));
            Assert.Equal(new[] { "F8" }, ShortcutStore.Instance.GetAll().Keys);
            // This time the user agrees, and the last box shown is the success message.
            Assert.Equal("Settings imported successfully!", Ui.Run(import.PerformClick, Ui.File(file), Ui.Reply(DialogResult.Yes)).Last());

            // Extra is gone and DefaultColorLib lost Blue, so the import replaces the stores
            // rather than merging into them.
            Assert.Equal(new[] { "DefaultColorLib", "Mine" }, Colors.ListLibraries());
            Assert.Equal(new[] { "Red" }, Colors.GetAllLibraries()["DefaultColorLib"].Keys);
            // The expected line is exactly as the rules list shows it, including the trailing
            // space. The OUT rule is gone.
            Assert.Equal(new[] { "IN → Red " }, Pick.Lines(Page(form, "Auto Color Rules")));
            Assert.Equal(new[] { "F7 → Red" }, Pick.Lines(Page(form, "Shortcuts")));
        }
    }
}
