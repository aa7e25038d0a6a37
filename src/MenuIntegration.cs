/*
 * Adds a "PigMent" top-level menu to the main menu strip of the form that hosts each newly created
 * Grasshopper canvas, and takes it away again on cleanup. Initialize subscribes once to
 * Instances.CanvasCreated, guarded by a static flag. Cleanup unsubscribes, strips every item
 * titled "PigMent" from the menu strips of all open forms and clears the static references. The
 * menu entries open the manager dialog, switch GroupContextMenuHandler.Enabled, run auto coloring
 * over all groups, or list the stored colors, which recolor the selected groups when clicked. The
 * Active Colors submenu is rebuilt from ColorStore whenever it or the PigMent menu opens or is
 * hovered, so it follows the store's current contents.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using PigmentsCore.Domains.Colors;

#nullable enable

namespace PigMent
{
    public class MenuIntegration
    {
        /// <summary>
        /// Set by Initialize and cleared by Cleanup, so repeated Initialize calls never attach
        /// OnCanvasCreated twice.
        /// </summary>
        private static bool _isInitialized;
        /// <summary>
        /// Holds only the most recently built top-level menu; Cleanup disposes it and sets it back
        /// to null.
        /// </summary>
        private static ToolStripMenuItem? _pigmentMenu;
        /// <summary>
        /// Kept so the toggle entry can be dropped together with the menu on cleanup.
        /// </summary>
        private static ToolStripMenuItem? _contextMenuToggleItem;

        public static void Initialize()
        {
            if (_isInitialized)
                return;

            Instances.CanvasCreated += OnCanvasCreated;
            _isInitialized = true;
        }

        public static void Cleanup()
        {
            if (!_isInitialized)
                return;

            // Any exception is swallowed; if one is thrown before the flag is reset,
            // _isInitialized stays true and a later Initialize does nothing.
            try
            {
                Instances.CanvasCreated -= OnCanvasCreated;
                RemovePigMentMenuFromAllForms();
                _isInitialized = false;
            }
            catch (Exception) { }
        }

        private static void RemovePigMentMenuFromAllForms()
        {
            try
            {
                // Covers every open form, because a menu may have been added to more than one
                // form's strip.
                foreach (Form form in Application.OpenForms)
                    if (form?.MainMenuStrip != null)
                        RemovePigMentMenu(form.MainMenuStrip);

                _pigmentMenu?.Dispose();
                _pigmentMenu = null;
                _contextMenuToggleItem = null;
            }
            catch (Exception) { }
        }

        private static void RemovePigMentMenu(MenuStrip menuStrip)
        {
            try
            {
                // ToList takes a snapshot of the matches first, since removing items while
                // enumerating the live Items collection would break the enumeration.
                foreach (var item in menuStrip.Items.Cast<ToolStripItem>()
                             .Where(item => item.Text == "PigMent").ToList())
                {
                    menuStrip.Items.Remove(item);
                    item.Dispose();
                }
            }
            catch (Exception) { }
        }

        private static void OnCanvasCreated(GH_Canvas canvas)
        {
            // A canvas that is not inside a form with a MainMenuStrip gets no menu.
            Form? targetForm = canvas.FindForm();
            if (targetForm?.MainMenuStrip != null)
                AddPigMentMenu(targetForm.MainMenuStrip);
        }

        private static void AddPigMentMenu(MenuStrip menuStrip)
        {
            // Check if menu already exists
            foreach (ToolStripItem item in menuStrip.Items)
            {
                // Several canvases can share one form, so an existing "PigMent" entry stops a
                // second copy from being built.
                if (item.Text == "PigMent")
                    return;
            }

            var pigmentMenu = new ToolStripMenuItem("PigMent");
            _pigmentMenu = pigmentMenu;

            // Color Manager
            var colorManagerItem = new ToolStripMenuItem("Color Manager...");
            colorManagerItem.Click += OpenColorManager;
            pigmentMenu.DropDownItems.Add(colorManagerItem);

            // Separator
            pigmentMenu.DropDownItems.Add(new ToolStripSeparator());

            // Group Context Menu Toggle
            _contextMenuToggleItem = new ToolStripMenuItem(GroupContextMenuHandler.Enabled
                ? "Disable Pigment Context Menu"
                : "Enable Pigment Context Menu");
            // With CheckOnClick, Checked is flipped before Click is raised, so
            // ToggleGroupContextMenu reads the new state.
            _contextMenuToggleItem.CheckOnClick = true;
            _contextMenuToggleItem.Checked = GroupContextMenuHandler.Enabled;
            _contextMenuToggleItem.Click += ToggleGroupContextMenu;
            pigmentMenu.DropDownItems.Add(_contextMenuToggleItem);

            // Separator before Apply Auto Colors
            pigmentMenu.DropDownItems.Add(new ToolStripSeparator());

            // Apply Auto Colors
            var applyAutoColorsItem = new ToolStripMenuItem("Apply Auto Colors to All Groups");
            applyAutoColorsItem.Click += ApplyAutoColors;
            pigmentMenu.DropDownItems.Add(applyAutoColorsItem);

            // Use refreshable named colors menu
            var namedColorsMenu = new ToolStripMenuItem("Active Colors");
            pigmentMenu.DropDownItems.Add(namedColorsMenu);

            // Refresh when the Active Colors submenu opens
            namedColorsMenu.DropDownOpening += (s, e) => RefreshNamedColorsMenu(namedColorsMenu);

            // Also refresh when the user hovers over the menu item itself
            namedColorsMenu.MouseEnter += (s, e) => RefreshNamedColorsMenu(namedColorsMenu);

            // Refresh Active Colors when the PigMent menu opens
            pigmentMenu.DropDownOpening += (s, e) =>
            {
                RefreshNamedColorsMenu(namedColorsMenu);
            };

            // Initial population
            RefreshNamedColorsMenu(namedColorsMenu);

            // Find insertion point (before Help or at end)
            var insertIndex = -1;
            // The menu goes in front of the first item whose text contains "Help" or "?". For
            // example, with File, Edit, Help the index is 2 and PigMent lands between Edit and
            // Help; with no match it is appended.
            for (var i = 0; i < menuStrip.Items.Count; i++)
                if (menuStrip.Items[i].Text.Contains("Help") || menuStrip.Items[i].Text.Contains("?"))
                {
                    insertIndex = i;
                    break;
                }

            if (insertIndex >= 0)
                menuStrip.Items.Insert(insertIndex, pigmentMenu);
            else
                menuStrip.Items.Add(pigmentMenu);
        }

        private static void ToggleGroupContextMenu(object? sender, EventArgs e)
        {
            if (sender is not ToolStripMenuItem menuItem) return;

            // The checked state is the single source for GroupContextMenuHandler.Enabled, and the
            // label then names the action the next click will perform.
            GroupContextMenuHandler.Enabled = menuItem.Checked;

            // Update the menu text to reflect current state
            menuItem.Text = menuItem.Checked
                ? "Disable Pigment Context Menu"
                : "Enable Pigment Context Menu";
        }

        private static void OpenColorManager(object? sender, EventArgs e)
        {
            try
            {
                // The using declaration disposes the dialog once ShowModal returns or throws.
                using var dialog = new PigmentManagerDialog();
                dialog.ShowModal();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error opening Color Manager: {ex.Message}",
                    "PigMent Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void ApplyAutoColors(object? sender, EventArgs e)
        {
            // Anything but Yes, including closing the box, leaves the groups untouched.
            if (MessageBox.Show(
                    "Applying auto colors will overwrite group colors and cannot be undone. " +
                    "Please save your work first. Do you want to continue?",
                    "Confirm Apply Auto Colors",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            try
            {
                GHRuleProcessor.ApplyAutoColorsToAllGroups();
                MessageBox.Show("Auto colors applied to all groups.",
                    "PigMent", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error applying auto colors: {ex.Message}",
                    "PigMent Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void RefreshNamedColorsMenu(ToolStripMenuItem namedColorsMenu)
        {
            // Prevent recursion
            if (namedColorsMenu.Tag as string == "refreshing") return;
            namedColorsMenu.Tag = "refreshing";

            try
            {
                // Old items are passed to Helpers.DisposeItems before the collection is cleared,
                // so each rebuild starts from an empty list.
                Helpers.DisposeItems(namedColorsMenu.DropDownItems);
                namedColorsMenu.DropDownItems.Clear();

                var allColors = ColorStore.Instance.GetAllColors();

                if (!allColors.Any())
                {
                    var noColorsItem = new ToolStripMenuItem("No colors defined");
                    noColorsItem.Enabled = false;
                    namedColorsMenu.DropDownItems.Add(noColorsItem);
                    return;
                }

                // Entries are sorted by Name. Each iteration has its own colorData and
                // drawingColor, so every click handler applies its own color.
                foreach (var colorData in allColors.Values.OrderBy(c => c.Name))
                {
                    var colorItem = new ToolStripMenuItem(colorData.Name);
                    var drawingColor = colorData.ToDrawingColor();
                    namedColorsMenu.DropDownItems.Add(colorItem);

                    colorItem.Image = CreateColorIcon(drawingColor);

                    colorItem.Click += (s, e) => ApplyColorToSelectedGroups(drawingColor, colorData.Name);
                }

                // Force refresh the menu item
                namedColorsMenu.Invalidate();
            }
            finally
            {
                namedColorsMenu.Tag = null;
            }
        }

        private static System.Drawing.Image CreateColorIcon(System.Drawing.Color color)
        {
            // Builds a solid 16x16 swatch by setting all 256 pixels to the given color.
            var bitmap = new System.Drawing.Bitmap(16, 16);
            for (var x = 0; x < 16; x++)
                for (var y = 0; y < 16; y++)
                    bitmap.SetPixel(x, y, color);
            return bitmap;
        }

        private static void ApplyColorToSelectedGroups(System.Drawing.Color color, string colorName)
        {
            // Works on the active canvas's document, not necessarily on the form whose menu was
            // clicked.
            GH_Document? currentDoc = Instances.ActiveCanvas?.Document;
            if (currentDoc == null) return;

            var selectedGroups = currentDoc.SelectedObjects()
                .OfType<GH_Group>()
                .ToList();

            if (!selectedGroups.Any())
            {
                MessageBox.Show("Please select one or more groups first.",
                    "PigMent", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            foreach (var group in selectedGroups)
            {
                // The undo event is recorded for each group before its colour changes.
                group.Attributes.DocObject.RecordUndoEvent("Applying color to selected groups");
                group.Colour = color;
            }
            // Refresh redraws the canvas so the new group colours show at once.
            Instances.ActiveCanvas?.Refresh();
        }
    }
}
