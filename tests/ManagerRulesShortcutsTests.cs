/*
 * Drives the Manager's Rules and Shortcuts tabs, each in its own window, and checks the list text
 * and the RuleStore and ShortcutStore singletons, reloading from file where persistence is at
 * stake. Pick collects the shared gestures: choosing drop down items by text, picking from a
 * colour button's menu, and reading or selecting lines of a tab's single list box. Both tabs are
 * tested for warnings on missing input, a question before replacing an existing entry, a marker
 * for entries whose colour is gone, and an import that lists entries with missing colours and
 * replaces the set only on Yes.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PigMent.Ui.Panels;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Rules;
using PigmentsCore.Domains.Shortcut;
using Xunit;

namespace PigMent.Tests
{
    /// <summary>Picks in the Manager's lists as a person does.</summary>
    internal static class Pick
    {
        /// <summary>Selects an item of a drop down by its text.</summary>
        public static void Item(ComboBox box, string text) => box.SelectedIndex = box.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(text);

        /// <summary>Selects an item in the drop down that lists it.</summary>
        public static void Item(Control root, string text) => Item(Ui.All<ComboBox>(root).First(b => b.Items.Cast<object>().Any(o => o.ToString() == text)), text);

        /// <summary>Presses a colour drop down's button (showing its text) and clicks a colour in its menu.</summary>
        public static void Color(Control root, string button, string color)
        {
            var pressed = Ui.Button(root, button);
            pressed.PerformClick();
            // The menu is closed before an item is clicked, so no open menu is left behind;
            // PerformClick on the item still picks the colour.
            pressed.ContextMenuStrip.Close();
            Ui.Item(pressed.ContextMenuStrip.Items, color).PerformClick();
        }

        /// <summary>
        /// Single throws unless the tab has exactly one list box; each line is returned as its
        /// text.
        /// </summary>
        public static string[] Lines(Control root) => Ui.All<ListBox>(root).Single().Items.Cast<object>().Select(o => o.ToString()).ToArray();

        /// <summary>
        /// Selects the first line starting with start. With no match FindIndex gives −1, which
        /// clears the selection.
        /// </summary>
        public static void Line(Control root, string start) => Ui.All<ListBox>(root).Single().SelectedIndex = Lines(root).ToList().FindIndex(l => l.StartsWith(start));
    }

    /// <summary>The Manager's Rules and Shortcuts tabs, driven through their controls.</summary>
    public class ManagerRulesShortcutsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this initializer runs once per test and
        /// each test gets its own folder for export files.
        /// </summary>
        private readonly string _folder = Ui.FreshConfig();

        private static RuleStore Rules => RuleStore.Instance;

        private static ShortcutStore Shortcuts => ShortcutStore.Instance;

        [Fact]
        public void RulesTab_AddsARule_WithItsPrefixStateLibraryAndColour()
        {
            Ui.Color("Mine", "Teal", 0, 128, 128);
            var tab = Ui.Win(new RulePanel());

            Pick.Item(tab, "Mine");
            Pick.Color(tab, "Select Color...", "Teal");
            // Surrounding spaces are dropped, and the rule is stored with prefix IN.
            Ui.All<TextBox>(tab).Single().Text = " IN ";
            // With the box unchecked, the rule is saved disabled.
            Ui.All<CheckBox>(tab).Single().Checked = false;
            // A successful add shows no message at all.
            Assert.Empty(Ui.Run(Ui.Button(tab, "Add Rule").PerformClick));

            // Each line reads prefix → colour (library) [state].
            Assert.Equal(new[] { "IN → Teal (Mine) [Disabled]" }, Pick.Lines(tab));
            // Reloading from file shows the rule was persisted, not only held in memory.
            Rules.RefreshFromFile();
            var rule = Rules.GetAll().Single();
            Assert.Equal(("IN", "Teal", "Mine", false), (rule.Prefix, rule.ColorName, rule.Library, rule.IsEnabled));
        }

        [Fact]
        public void AddRule_WarnsOfAMissingPrefixOrColour_AndAsksBeforeReplacing()
        {
            Ui.Color("DefaultColorLib", "Red", 255, 0, 0);
            Ui.Color("DefaultColorLib", "Blue", 0, 0, 255);
            Rules.AddOrUpdate("IN", "Red", "DefaultColorLib", true);
            var tab = Ui.Win(new RulePanel());
            var add = Ui.Button(tab, "Add Rule");

            // The prefix is checked before the colour, so each click meets one warning in turn.
            Assert.Equal(new[] { "Please enter a prefix." }, Ui.Run(add.PerformClick));
            Ui.All<TextBox>(tab).Single().Text = "IN";
            Assert.Equal(new[] { "Please select a color." }, Ui.Run(add.PerformClick));
            Pick.Color(tab, "Select Color...", "Blue");
            Assert.Equal(new[] { "A rule for prefix 'IN' already exists. Do you want to update it?" }, Ui.Run(add.PerformClick, Ui.Reply(DialogResult.No)));
            Assert.Equal("Red", Rules.GetAll().Single().ColorName);
            Ui.Run(add.PerformClick, Ui.Reply(DialogResult.Yes));
            Assert.Equal(new[] { "IN → Blue (DefaultColorLib) [Enabled]" }, Pick.Lines(tab));

            // Deleting Blue from the store leaves the tab's picked colour missing, so a new prefix
            // is refused and no rule is added.
            ColorStore.Instance.DeleteColor("Blue");
            Ui.All<TextBox>(tab).Single().Text = "OUT";
            Assert.Equal(new[] { "Color 'Blue' does not exist in library 'DefaultColorLib'." }, Ui.Run(add.PerformClick));
            Assert.Single(Rules.GetAll());
        }

        [Fact]
        public void RulesList_MarksMissingColours_AndTogglesEditsDeletesAndClears()
        {
            Ui.Color("DefaultColorLib", "Red", 255, 0, 0);
            Ui.Color("Mine", "Teal", 0, 128, 128);
            Rules.AddOrUpdate("IN", "Red", "DefaultColorLib", true);
            Rules.AddOrUpdate("OUT", "Gone", "DefaultColorLib", false);
            var tab = Ui.Win(new RulePanel());
            // A rule whose colour is absent shows the Color Missing marker next to its state.
            Assert.Equal("OUT → Gone (DefaultColorLib) [Disabled (Color Missing)]", Pick.Lines(tab)[1]);

            Pick.Line(tab, "IN");
            Ui.Button(tab, "Toggle Enabled").PerformClick();
            Pick.Line(tab, "IN");
            // The dialog is filled with a new prefix, library and colour before Save; the line
            // keeps Disabled from the earlier toggle.
            Ui.Run(Ui.Button(tab, "Edit Selected").PerformClick, form =>
            {
                Ui.All<TextBox>(form).Single().Text = "INPUT";
                Pick.Item(form, "Mine");
                Pick.Color(form, "Select Color...", "Teal");
                Ui.Button(form, "Save").PerformClick();
            });
            Assert.Equal(new[] { "INPUT → Teal (Mine) [Disabled]", "OUT → Gone (DefaultColorLib) [Disabled (Color Missing)]" }, Pick.Lines(tab));

            Pick.Line(tab, "OUT");
            Ui.Run(Ui.Button(tab, "Delete Selected").PerformClick, Ui.Reply(DialogResult.Yes));
            Assert.Equal(new[] { "INPUT" }, Rules.GetAll().Select(r => r.Prefix));

            var boxes = Ui.Run(Ui.Button(tab, "Clear All Rules").PerformClick, Ui.Reply(DialogResult.Yes));
            // The count in the message is the number of rules removed, here one.
            Assert.Equal("All 1 rules have been deleted.", boxes.Last());
            Assert.Empty(Rules.GetAll());
            Assert.Empty(Pick.Lines(tab));
        }

        [Fact]
        public void RulesExportImport_RestoresTheRules_AskingBeforeSkippingThoseWhoseColourIsMissing()
        {
            Ui.Color("DefaultColorLib", "Red", 255, 0, 0);
            Ui.Color("Mine", "Teal", 0, 128, 128);
            Rules.AddOrUpdate("IN", "Red", "DefaultColorLib", true);
            Rules.AddOrUpdate("OUT", "Teal", "Mine", false);
            Rules.AddOrUpdate("X", "Gone", "Mine", true);
            var file = Path.Combine(_folder, "rules.json");
            var tab = Ui.Win(new RulePanel());
            // Exports IN, OUT and X, where X names the absent colour Gone.
            Ui.Run(Ui.Button(tab, "Export Rules").PerformClick, Ui.File(file));
            // The store is then changed, IN removed and TMP added, so that a replacing import can
            // be seen.
            Rules.Remove("IN");
            Rules.AddOrUpdate("TMP", "Red", "DefaultColorLib", true);

            // No leaves the current rules as they were.
            var boxes = Ui.Run(Ui.Button(tab, "Import Rules").PerformClick, Ui.File(file), Ui.Reply(DialogResult.No));
            Assert.Equal("These colors were not found, so their rules will be skipped:\nX → Gone (Mine)\n\nDo you want to replace your rules with the others?", boxes.Last());
            Assert.Equal(new[] { "OUT", "TMP", "X" }, Rules.GetAll().Select(r => r.Prefix).OrderBy(p => p));
            // Yes replaces them with the two rules whose colours exist: TMP goes and X is skipped.
            Ui.Run(Ui.Button(tab, "Import Rules").PerformClick, Ui.File(file), Ui.Reply(DialogResult.Yes));
            Assert.Equal(new[] { "IN → Red (DefaultColorLib) [Enabled]", "OUT → Teal (Mine) [Disabled]" }, Pick.Lines(tab));

            // An empty JSON object is refused as a rule file, and the two rules stay in place.
            File.WriteAllText(file, "{}");
            Assert.Equal("Failed to import rules: Invalid rule file format.", Ui.Run(Ui.Button(tab, "Import Rules").PerformClick, Ui.File(file)).Last());
            Assert.Equal(2, Rules.GetAll().Count());
        }

        [Fact]
        public void ShortcutsTab_AssignsAKey_WithItsLibraryAndColour()
        {
            Ui.Color("Mine", "Teal", 0, 128, 128);
            var tab = Ui.Win(new ShortcutPanel());

            Pick.Item(tab, "Mine");
            Pick.Color(tab, "Select Color...", "Teal");
            Pick.Item(tab, "F8");
            Assert.Empty(Ui.Run(Ui.Button(tab, "Assign Shortcut").PerformClick));

            Assert.Equal(new[] { "F8 → Teal (Mine)" }, Pick.Lines(tab));
            Shortcuts.RefreshFromFile();
            // GetAll is keyed by the shortcut key, so the value holds the assignment.
            var shortcut = Shortcuts.GetAll().Single().Value;
            Assert.Equal(("F8", "Teal", "Mine"), (shortcut.Shortcut, shortcut.ColorName, shortcut.Library));
        }

        [Fact]
        public void AssignShortcut_WarnsOfAMissingColourOrKey_AndAsksBeforeReplacing()
        {
            Ui.Color("DefaultColorLib", "Red", 255, 0, 0);
            var blue = Ui.Color("DefaultColorLib", "Blue", 0, 0, 255);
            // Only Name is given, so the assignment refers to the colour by name within the
            // library.
            Shortcuts.Set("F7", new ColorData { Name = "Red" }, "DefaultColorLib");
            var tab = Ui.Win(new ShortcutPanel());
            var assign = Ui.Button(tab, "Assign Shortcut");

            // The colour is checked before the key.
            Assert.Equal(new[] { "Please select a color." }, Ui.Run(assign.PerformClick));
            Pick.Color(tab, "Select Color...", "Blue");
            Assert.Equal(new[] { "Please select a shortcut key." }, Ui.Run(assign.PerformClick));
            Pick.Item(tab, "F7");
            Assert.Equal(new[] { "Shortcut 'F7' is already assigned to 'Red'. Do you want to replace it?" }, Ui.Run(assign.PerformClick, Ui.Reply(DialogResult.No)));
            Assert.Equal("Red", Shortcuts.GetAll()["F7"].ColorName);
            Ui.Run(assign.PerformClick, Ui.Reply(DialogResult.Yes));
            // After replacement, F7 resolves to Blue's channels, compared as System.Drawing
            // colours.
            Assert.Equal(blue.ToDrawingColor(), Shortcuts.GetColorByShortcut("F7").ToDrawingColor());
        }

        [Fact]
        public void ShortcutsList_MarksMissingColours_AndEditsRemovesAndClears()
        {
            Ui.Color("DefaultColorLib", "Red", 255, 0, 0);
            Ui.Color("DefaultColorLib", "Blue", 0, 0, 255);
            Shortcuts.Set("F7", new ColorData { Name = "Red" }, "DefaultColorLib");
            Shortcuts.Set("F8", new ColorData { Name = "Gone" }, "DefaultColorLib");
            var tab = Ui.Win(new ShortcutPanel());
            Assert.Equal("F8 → Gone (DefaultColorLib) (Color Missing)", Pick.Lines(tab)[1]);

            Pick.Line(tab, "F7");
            Ui.Run(Ui.Button(tab, "Edit Selected").PerformClick, form =>
            {
                Pick.Item(form, "F9");
                // In the edit dialog the colour button shows the current colour's name, Red,
                // rather than Select Color....
                Pick.Color(form, "Red", "Blue");
                Ui.Button(form, "Save").PerformClick();
            });
            // F7 no longer appears, and F9 now holds Blue.
            Assert.Equal(new[] { "F8 → Gone (DefaultColorLib) (Color Missing)", "F9 → Blue (DefaultColorLib)" }, Pick.Lines(tab));

            Pick.Line(tab, "F8");
            Ui.Run(Ui.Button(tab, "Remove Selected").PerformClick, Ui.Reply(DialogResult.Yes));
            Assert.Equal(new[] { "F9" }, Shortcuts.GetAll().Keys);

            var boxes = Ui.Run(Ui.Button(tab, "Clear All Shortcuts").PerformClick, Ui.Reply(DialogResult.Yes));
            Assert.Equal("All 1 shortcut assignments have been removed.", boxes.Last());
            Assert.Empty(Shortcuts.GetAll());
            Assert.Empty(Pick.Lines(tab));
        }

        [Fact]
        public void ShortcutsExportImport_ReplacesTheAssignments_AskingBeforeSkippingMissingColours()
        {
            Ui.Color("Mine", "Teal", 0, 128, 128);
            Shortcuts.Set("F7", new ColorData { Name = "Teal" }, "Mine");
            Shortcuts.Set("F8", new ColorData { Name = "Gone" }, "Mine");
            var file = Path.Combine(_folder, "shortcuts.json");
            var tab = Ui.Win(new ShortcutPanel());
            // Exports F7 → Teal and F8 → Gone, where Gone is absent.
            Ui.Run(Ui.Button(tab, "Export Shortcuts").PerformClick, Ui.File(file));
            Shortcuts.Remove("F7");
            Shortcuts.Set("F12", new ColorData { Name = "Teal" }, "Mine");

            // No keeps F12 and F8 as they stood.
            var boxes = Ui.Run(Ui.Button(tab, "Import Shortcuts").PerformClick, Ui.File(file), Ui.Reply(DialogResult.No));
            Assert.Equal("These colors were not found, so their shortcuts will be skipped:\nF8 → Gone (Mine)\n\nDo you want to replace your shortcuts with the others?", boxes.Last());
            Assert.Equal(new[] { "F12", "F8" }, Shortcuts.GetAll().Keys.OrderBy(k => k));
            // Yes replaces all assignments with the only one whose colour exists, F7, so F12 and
            // F8 go.
            Ui.Run(Ui.Button(tab, "Import Shortcuts").PerformClick, Ui.File(file), Ui.Reply(DialogResult.Yes));
            Assert.Equal(new[] { "F7 → Teal (Mine)" }, Pick.Lines(tab));
            Assert.Equal(new[] { "F7" }, Shortcuts.GetAll().Keys);
        }
    }
}
