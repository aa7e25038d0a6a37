/*
 * Drives the Manager's Colors tab in a window through its controls. It checks the results on
 * screen, in the ColorStore singleton and in the JSON file under the test folder. Each test seeds
 * colours or libraries, opens a fresh ColorsPanel with Open, and then acts through buttons, text
 * boxes found by their hint labels, the single drop down and grids found by column header. Because
 * helpers find controls by what they show rather than by field, a changed hint, header or button
 * text breaks the lookups. Select sets grid rows one by one, and the rename and save tests rely on
 * the panel reacting to that selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PigMent.Ui.Panels;
using PigmentsCore.Domains.Colors;
using Xunit;

namespace PigMent.Tests
{
    /// <summary>
    /// The Manager's Colors tab: the panel in a window, driven through its buttons, boxes, drop down and grids.
    /// </summary>
    public class ManagerColorsTests : PanelTest
    {
        /// <summary>
        /// The single shared instance, read directly so that assertions see what the panel wrote
        /// without going back through the UI.
        /// </summary>
        private static ColorStore Colors => ColorStore.Instance;

        /// <summary>Opens the tab as the Manager does, on the data saved so far.</summary>
        private void Open() => Open(new ColorsPanel());

        /// <summary>The text box showing that hint while empty.</summary>
        private TextBox Box(string hint) => Ui.All<TextBox>(_view).First(t => t.Controls.OfType<Label>().Any(l => l.Text == hint));

        /// <summary>
        /// Single throws unless the tab holds exactly one drop down, which ties these tests to one
        /// library selector.
        /// </summary>
        private ComboBox Library => Ui.All<ComboBox>(_view).Single();

        /// <summary>
        /// Matches a header exactly, so "Name" finds the colour grid and not the "Library Name"
        /// grid, unlike the EndsWith test in Names.
        /// </summary>
        private DataGridView Grid(string header) => Ui.All<DataGridView>(_view).First(g => g.Columns.Cast<DataGridViewColumn>().Any(c => c.HeaderText == header));

        private DataGridView ColorGrid => Grid("Name");

        /// <summary>The names a grid shows, row by row (its "Name" or "Library Name" column).</summary>
        private static string[] Names(DataGridView grid)
        {
            // The first column whose header ends in "Name" serves both grids. Cells are cast to
            // string, so a cell holding another type throws.
            var column = grid.Columns.Cast<DataGridViewColumn>().First(c => c.HeaderText.EndsWith("Name")).Index;
            return grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[column].Value).ToArray();
        }

        private static void Select(DataGridView grid, params string[] names)
        {
            // Every row's Selected flag is set, clearing unnamed rows so earlier picks don't
            // linger. Rows are matched by displayed name, so duplicate names would be selected
            // together.
            for (var i = 0; i < grid.Rows.Count; i++) grid.Rows[i].Selected = names.Contains(Names(grid)[i]);
        }

        /// <summary>
        /// Packs the four channels into one tuple so a single Assert.Equal compares a whole colour,
        /// alpha included, such as (10, 20, 30, 255).
        /// </summary>
        private static (int, int, int, int) Of(ColorData c) => (c.R, c.G, c.B, c.A);

        [Fact]
        public void SaveColor_PutsThePickedColourUnderItsNameInTheActiveLibrary()
        {
            Open();
            // The first flat button is taken as the colour swatch and clicked through Ui.Run with
            // Ui.Rgb(10, 20, 30); the assertion below expects exactly that colour to be stored.
            Ui.Run(() => Ui.All<Button>(_view).First(b => b.FlatStyle == FlatStyle.Flat).PerformClick(), Ui.Rgb(10, 20, 30));
            Box("Enter color name...").Text = "Sky";
            Click("Save Color");

            // Only R, G and B were picked, yet alpha comes back as 255.
            Assert.Equal((10, 20, 30, 255), Of(Colors.GetAllColors()["Sky"]));
            Assert.Equal(new[] { "Sky" }, Names(ColorGrid));
            // Finding the quoted name in PigMent/ColorLibraries.json under _folder shows the save
            // reached disk, not only memory.
            Assert.Contains("\"Sky\"", File.ReadAllText(Path.Combine(_folder, "PigMent", "ColorLibraries.json")));
        }

        [Fact]
        public void ColorGrid_PaintsEachSwatchInItsOwnRow()
        {
            Ui.Color("DefaultColorLib", "Blue", 0, 0, 255);
            Ui.Color("DefaultColorLib", "Red", 255, 0, 0);
            Open();
            // Cell (0, 1) is column 0 of the second row. Blue was added first and Red second, so a
            // red pixel there shows each row paints its own swatch.
            Assert.Equal(Color.Red.ToArgb(), Ui.Pixel(ColorGrid, ColorGrid.GetCellDisplayRectangle(0, 1, false)).ToArgb());
        }

        [Fact]
        public void SaveColor_WarnsOnAnEmptyName_AndAsksBeforeOverriding()
        {
            Ui.Color("DefaultColorLib", "Red", 255, 0, 0);
            Ui.Color("DefaultColorLib", "Blue", 0, 0, 255);
            Open();
            var name = Box("Enter color name...");
            // A name of spaces only gets the empty-name warning, the only message expected.
            name.Text = "  ";
            Assert.Equal(new[] { "Please enter a color name." }, Run("Save Color"));

            Select(ColorGrid, "Red");
            // Selecting a row copies its name into the name box, so the next step only needs to
            // change the text.
            Assert.Equal("Red", name.Text);
            name.Text = "Blue";
            // No leaves Blue untouched. Yes then stores the picked colour, still Red's 255, 0, 0
            // from the selection, under Blue.
            Assert.Equal(new[] { "A color named 'Blue' already exists. Override?" }, Run("Save Color", Ui.Reply(DialogResult.No)));
            Assert.Equal((0, 0, 255, 255), Of(Colors.GetAllColors()["Blue"]));

            Run("Save Color", Ui.Reply(DialogResult.Yes));
            Assert.Equal((255, 0, 0, 255), Of(Colors.GetAllColors()["Blue"]));
        }

        [Fact]
        public void SelectedColour_IsRenamedAndDeleted_OrTheTabSaysNoneIsSelected()
        {
            Ui.Color("DefaultColorLib", "Red", 255, 0, 0);
            Ui.Color("DefaultColorLib", "Blue", 0, 0, 255);
            Open();
            // With no row selected, delete gives only this warning.
            Assert.Equal(new[] { "Please select a color to delete." }, Run("Delete Selected"));

            Select(ColorGrid, "Red");
            // Renaming Red to the existing Blue fails. The failure text is the last of the
            // messages, after the rename prompt.
            Assert.Equal("Failed to rename color. A color named 'Blue' may already exist.", Run("Rename Selected", Ui.Fill("OK", "Blue"), Ui.Reply(DialogResult.OK)).Last());
            Run("Rename Selected", Ui.Fill("OK", "Crimson"));
            // The renamed colour now follows Blue in the grid.
            Assert.Equal(new[] { "Blue", "Crimson" }, Names(ColorGrid));

            Select(ColorGrid, "Blue");
            Run("Delete Selected", Ui.Reply(DialogResult.No));
            // Answering No keeps both colours.
            Assert.Equal(2, Colors.GetAllColors().Count);
            Select(ColorGrid, "Blue");
            Run("Delete Selected", Ui.Reply(DialogResult.Yes));
            Assert.Equal(new[] { "Crimson" }, Names(ColorGrid));
            // After reloading from disk, Red's channels 255, 0, 0 are found under Crimson, so the
            // rename was persisted.
            Colors.RefreshAllLibsFromFile();
            Assert.Equal((255, 0, 0, 255), Of(Colors.GetAllColors()["Crimson"]));
        }

        [Fact]
        public void Libraries_SwitchAndCreate_AndDeleteAllButTheDefault()
        {
            Ui.Color("Mine", "Olive", 128, 128, 0);
            Open();
            // The default library is refused before any confirmation, so the refusal is the only
            // message.
            Assert.Equal(new[] { "The DefaultColorLib cannot be deleted." }, Run("Delete Library"));

            // Choosing a library in the drop down makes it the store's active library and fills
            // the grid with its colours.
            Library.SelectedIndex = Library.FindStringExact("Mine");
            Assert.Equal("Mine", Colors.ActiveLibraryName);
            Assert.Equal(new[] { "Olive" }, Names(ColorGrid));
            Box("New library name...").Text = "Mine";
            // A name already in use makes creation fail with a message that begins with this text.
            Assert.StartsWith("Failed to create library:", Run("Create").Single());

            Box("New library name...").Text = "Fresh";
            Click("Create");
            Assert.Equal("Fresh", Library.Text);
            Assert.Equal("Fresh", Colors.ActiveLibraryName);
            // A created library becomes active and starts with no colours.
            Assert.Empty(Names(ColorGrid));

            Run("Delete Library", Ui.Reply(DialogResult.No));
            Assert.True(Colors.LibraryExists("Fresh"));
            Run("Delete Library", Ui.Reply(DialogResult.Yes));
            // Once Fresh is deleted, the drop down lists the remaining two and falls back to the
            // default.
            Assert.Equal(new[] { "DefaultColorLib", "Mine" }, Library.Items.Cast<object>().Select(o => o.ToString()));
            Assert.Equal("DefaultColorLib", Library.Text);
        }

        [Fact]
        public void RenameAndClone_KeepTheColours_UnderAFreeName()
        {
            Ui.Color("Mine", "Olive", 128, 128, 0);
            // Mine is made active before the tab opens, so Rename acts on Mine; the list after the
            // rename holds only DefaultColorLib and Ours.
            Colors.LoadLibrary("Mine");
            Open();
            Box("Rename to...").Text = "DefaultColorLib";
            // Renaming onto a taken name is refused with one message.
            Assert.Equal(new[] { "A library named 'DefaultColorLib' already exists." }, Run("Rename"));

            Box("Rename to...").Text = "Ours";
            Click("Rename");
            Assert.Equal(new[] { "DefaultColorLib", "Ours" }, Colors.ListLibraries());
            Assert.Equal("Ours", Library.Text);

            // Clone picks the first free name: Ours_Copy, then Ours_Copy_1 once Ours_Copy exists.
            Assert.Equal(new[] { "Library cloned as 'Ours_Copy'." }, Run("Clone Library"));
            Assert.Equal(new[] { "Library cloned as 'Ours_Copy_1'." }, Run("Clone Library"));
            // The clone carries Olive with 128, 128, 0 and alpha 255.
            Assert.True(Colors.TryGetColorFromLibrary("Ours_Copy_1", "Olive", out var olive));
            Assert.Equal((128, 128, 0, 255), Of(olive));
        }

        [Fact]
        public void ExportSelected_ThenImport_AsksBeforeOverwritingConflicts()
        {
            Ui.Color("Shared", "Red", 255, 0, 0);
            Ui.Color("Only", "Blue", 0, 0, 255);
            Open();
            var file = Path.Combine(_folder, "libs.json");
            // Exporting with no library rows selected only warns.
            Assert.Equal(new[] { "Please select at least one library to export." }, Run("Export Selected"));
            Select(Grid("Library Name"), "Shared", "Only");
            Assert.Equal("Successfully exported 2 libraries.", Run("Export Selected", Ui.File(file), Ui.Reply(DialogResult.OK)).Last());

            var all = Path.Combine(_folder, "all.json");
            // Export All counts three libraries: DefaultColorLib, Shared and Only.
            Assert.Equal("Successfully exported all 3 libraries.", Run("Export All", Ui.File(all), Ui.Reply(DialogResult.OK)).Last());
            Assert.Equal(3, Colors.GetExportFileInfo(all).LibraryCount);

            // Between export and import, Only is deleted and Shared's Red becomes 0, 9, 0, so the
            // import adds one library and overwrites another.
            Colors.DeleteLibrary("Only");
            Ui.Color("Shared", "Red", 0, 9, 0);
            var preview = Run("Preview Import File", Ui.File(file), Ui.Reply(DialogResult.OK)).Last();
            Assert.Contains("• Shared (will overwrite existing)", preview);
            // The two colours counted are Red and Blue across the two exported libraries.
            Assert.Contains("Total Colors: 2", preview);

            // No to the overwrite list cancels the whole import, so even Only, which does not
            // exist, stays absent.
            Assert.StartsWith("The following libraries already exist and will be overwritten:\nShared\n", Run("Import Libraries", Ui.File(file), Ui.Reply(DialogResult.No)).Last());
            Assert.False(Colors.LibraryExists("Only"));

            // Yes imports both libraries, so Red's exported 255, 0, 0 replaces 0, 9, 0 and Only is
            // listed again.
            Assert.Contains("Successfully imported: 2", Run("Import Libraries", Ui.File(file), Ui.Reply(DialogResult.Yes), Ui.Reply(DialogResult.OK)).Last());
            Assert.Equal((255, 0, 0, 255), Of(Colors.GetAllLibraries()["Shared"]["Red"]));
            Assert.Contains("Only", Names(Grid("Library Name")));
        }
    }
}
