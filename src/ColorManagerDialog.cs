/*
 * Runs a dialog for managing the settings kept by ColorPresetStore: named color presets, auto
 * color rules that map a group name prefix to a color, F7–F12 shortcut-to-color assignments, and
 * import/export of all of these. The constructor builds four tab panels and then loads data from
 * the store. Each button handler checks its input, writes through ColorPresetStore, and then
 * rebuilds the affected list from the store. It never edits list contents in place. The
 * Create*Panel methods assign the control fields that the Load* methods read, so the panels must
 * be built before any load runs. A lock-guarded static instance is handed out by GetInstance and
 * disposed by ReleaseInstance.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using System.Runtime.InteropServices;
using PigMent.Ui;
using PigmentsCore.Domains.Colors;

namespace PigMent
{
    /// <summary>
    /// The Dialog&lt;bool&gt; result is true when the Close button closes it.
    /// </summary>
    public class ColorManagerDialog : Dialog<bool>
    {
        /// <summary>
        /// Guards every read and write of _instance, so concurrent GetInstance and ReleaseInstance
        /// calls cannot create two dialogs or hand out one being released.
        /// </summary>
        private static readonly object Lock = new object();
        private static ColorManagerDialog _instance;

        private ListBox _autoRulesList;
        private ColorDropDownWithIcons _colorDropDown;
        private GridView<ColorData> _colorGrid;
        private ColorPicker _colorPicker;
        private TextBox _nameBox;
        private TextBox _prefixBox;
        private ColorDropDownWithIcons _shortcutColorDropDown;
        private DropDown _shortcutKeyDropDown;
        private ListBox _shortcutList;
        /// <summary>
        /// Context menus in this list are disposed and the list is cleared when the dialog is
        /// disposed, because they are not disposed along with the control tree.
        /// </summary>
        private readonly List<ContextMenu> _managedContextMenus = new List<ContextMenu>();

        public ColorManagerDialog()
        {
            Title = "PigMent - Color Manager";

            // Add window management - use a larger percentage of screen space
            SizeF screenSize = Screen.PrimaryScreen.WorkingArea.Size;

            // Use 60% of screen width and 70% of screen height for better default size
            var defaultWidth = Math.Min(Math.Max(screenSize.Width * 0.6f, 650), screenSize.Width);
            var defaultHeight = Math.Min(Math.Max(screenSize.Height * 0.7f, 500), screenSize.Height);

            // The float-to-int casts truncate, so 1152.6 becomes 1152.
            ClientSize = new Size((int)defaultWidth, (int)defaultHeight);
            MinimumSize = new Size(600, 450);
            Resizable = true;
            DisplayMode = DialogDisplayMode.Navigation;

            // Keeps the dialog above other windows while it is open.
            Topmost = true;

            // Must come before LoadData, because LoadColors calls RefreshFromCurrentLibrary on
            // both color dropdowns and LoadAutoRules and LoadShortcutAssignments fill list boxes,
            // all of which are created here.
            InitializeComponents();
            LoadData();
        }

        public static ColorManagerDialog GetInstance()
        {
            lock (Lock)
            {
                // A disposed instance is replaced as well as a missing one, so callers never
                // receive a dialog whose controls have already been torn down.
                if (_instance == null || _instance.IsDisposed)
                {
                    _instance = new ColorManagerDialog();
                }
                // Returning inside the lock means the caller gets exactly the instance that was
                // checked or created.
                return _instance;
            }
        }

        public static void ReleaseInstance()
        {
            lock (Lock)
            {
                if (_instance != null && !_instance.IsDisposed)
                {
                    // Runs the Dispose(bool) override below, which detaches the grid handler and
                    // disposes tracked context menus before the base disposal.
                    _instance.Dispose(); // Clean up all event handlers and resources
                }
                // Cleared even when the instance was already disposed, so the next GetInstance
                // builds a fresh dialog.
                _instance = null;
            }
        }

        private void InitializeComponents()
        {
            var tabControl = new TabControl();

            // Colors tab
            var colorsTab = new TabPage { Text = "Named Colors" };
            colorsTab.Content = CreateColorsPanel();
            tabControl.Pages.Add(colorsTab);

            // Auto Color Rules tab
            var rulesTab = new TabPage { Text = "Auto Color Rules" };
            rulesTab.Content = CreateAutoRulesPanel();
            tabControl.Pages.Add(rulesTab);

            // Shortcuts tab
            var shortcutsTab = new TabPage { Text = "Shortcuts" };
            shortcutsTab.Content = CreateShortcutManagerPanel();
            tabControl.Pages.Add(shortcutsTab);

            // Import/Export tab
            var importExportTab = new TabPage { Text = "Import/Export" };
            importExportTab.Content = CreateImportExportPanel();
            tabControl.Pages.Add(importExportTab);

            var closeButton = new Button { Text = "Close" };
            // Close(true) makes the dialog's result true; no other code in this class sets a
            // result.
            closeButton.Click += (s, e) => Close(true);

            Content = new StackLayout
            {
                Padding = 10,
                Spacing = 10,
                Items =
                {
                    new StackLayoutItem(tabControl, HorizontalAlignment.Stretch, true),
                    new StackLayoutItem(closeButton, HorizontalAlignment.Right)
                }
            };
        }

        private Control CreateColorsPanel()
        {
            _colorPicker = new ColorPicker
            {
                AllowAlpha = true,
                Value = Colors.White
            };

            _nameBox = new TextBox { PlaceholderText = "Enter color name..." };

            var saveButton = new Button { Text = "Save Color" };
            var deleteButton = new Button { Text = "Delete Selected" };

            // Use pure Eto GridView instead of SWF control for better dialog handling
            _colorGrid = new GridView<ColorData>
            {
                ShowHeader = true,
                AllowMultipleSelection = false,
                RowHeight = 32,
                GridLines = GridLines.Both
            };

            // Create named column with DrawableCell for complete control
            var colorCell = new DrawableCell();
            // Draws the color swatch for each row by hand, since the grid has no built-in cell for
            // colors.
            colorCell.Paint += (sender, e) => {
                // Safely get the color from the item
                var colorData = e.Item as ColorData;
                // A row that is not a ColorData, or a null item, is painted white instead of
                // throwing.
                var color = colorData?.ToEtoColor() ?? Colors.White;

                // Get the cell bounds with proper padding
                var clipRect = e.ClipRectangle;
                // Insets the swatch 6 pixels on every side, so a 60×32 cell yields a 48×20 swatch
                // starting at (X+6, Y+6).
                var swatchRect = new RectangleF(clipRect.X + 6, clipRect.Y + 6, clipRect.Width - 12, clipRect.Height - 12);

                // Draw the color swatch with border
                using var brush = new SolidBrush(color);
                using var lightPen = new Pen(Colors.White, 1);
                using var darkPen = new Pen(Colors.DarkGray, 1);
                e.Graphics.FillRectangle(brush, swatchRect);
                e.Graphics.DrawRectangle(lightPen, swatchRect); // Light border for dark colors
                e.Graphics.DrawRectangle(darkPen, swatchRect); // Dark border for light colors
            };
            _colorGrid.Columns.Add(new GridColumn
            {
                HeaderText = "Color",
                Width = 60,
                DataCell = colorCell,
                Resizable = false,
                AutoSize = false
            });

            _colorGrid.Columns.Add(new GridColumn
            {
                HeaderText = "Name",
                DataCell = new TextBoxCell { Binding = Binding.Property<ColorData, string>(c => c.Name) },
                Resizable = true,
                AutoSize = true
            });

            saveButton.Click += SaveColor;
            deleteButton.Click += DeleteColor;
            // Selecting a row copies its color and name into the editor fields, so pressing Save
            // afterwards targets that same name and goes through the override prompt.
            _colorGrid.SelectionChanged += OnColorSelected;

            return new StackLayout
            {
                Padding = 10,
                Spacing = 10,
                Items =
                {
                    new Label { Text = "Pick a color and give it a name to save it as a preset." },
                    new TableLayout
                    {
                        Spacing = new Size(5, 5),
                        Rows =
                        {
                            new TableRow(new Label { Text = "Color:" }, _colorPicker),
                            new TableRow(new Label { Text = "Name:" }, _nameBox)
                        }
                    },
                    new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 5,
                        Items = { saveButton, deleteButton }
                    },
                    new StackLayoutItem(_colorGrid, HorizontalAlignment.Stretch, true)
                }
            };
        }

        private Control CreateAutoRulesPanel()
        {
            _prefixBox = new TextBox { PlaceholderText = "Enter group prefix..." };
            _colorDropDown = new ColorDropDownWithIcons();

            var addButton = new Button { Text = "Add Rule" };
            var deleteButton = new Button { Text = "Delete Selected" };
            _autoRulesList = new ListBox();

            addButton.Click += AddAutoRule;
            deleteButton.Click += DeleteAutoRule;

            return new StackLayout
            {
                Padding = 10,
                Spacing = 10,
                Items =
                {
                    new Label { Text = "Automatically color groups based on their name prefix." },
                    new TableLayout
                    {
                        Spacing = new Size(5, 5),
                        Rows =
                        {
                            new TableRow(new Label { Text = "Prefix:" }, _prefixBox),
                            new TableRow(new Label { Text = "Color:" }, _colorDropDown)
                        }
                    },
                    new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 5,
                        Items = { addButton, deleteButton }
                    },
                    new Label { Text = "Auto Color Rules:" },
                    new StackLayoutItem(_autoRulesList, HorizontalAlignment.Stretch, true)
                }
            };
        }

        private Control CreateImportExportPanel()
        {
            var exportButton = new Button { Text = "Export Settings..." };
            var importButton = new Button { Text = "Import Settings..." };
            var showConfigButton = new Button { Text = "Show Config Folder" };

            exportButton.Click += ExportSettings;
            importButton.Click += ImportSettings;
            showConfigButton.Click += ShowConfigFolder;

            return new StackLayout
            {
                Padding = 10,
                Spacing = 10,
                Items =
                {
                    new Label { Text = "Export your settings to a file for backup or sharing." },
                    exportButton,
                    new Label { Text = "Import settings from a file. This will replace current settings." },
                    importButton,
                    new Label { Text = "Open the configuration folder." },
                    showConfigButton,
                    new StackLayoutItem(null, true)
                }
            };
        }

        private void LoadData()
        {
            LoadColors();
            LoadAutoRules();
            LoadShortcutAssignments();
        }

        private void LoadColors()
        {
            // Existing colors are sorted by name for display. The store's Values are used here and
            // its Keys in SaveColor, so each color is looked up by its name.
            var colors = ColorPresetStore.GetColors().Values.OrderBy(c => c.Name).ToList();

            // Use DataStore for GridView
            _colorGrid.DataStore = colors;

            // Refresh the dropdown colors to match the grid
            _colorDropDown.RefreshFromCurrentLibrary();

            // Refresh the shortcut color dropdown as well
            _shortcutColorDropDown.RefreshFromCurrentLibrary();
        }

        private void LoadAutoRules()
        {
            // The list is rebuilt from scratch each time, so repeated calls after adds or deletes
            // never duplicate entries.
            _autoRulesList.Items.Clear();
            var rules = ColorPresetStore.GetAutoColorRules().OrderBy(r => r.Prefix).ToList();

            foreach (var rule in rules)
            {
                // Enabled rules get an empty status, so their text ends with a trailing space, for
                // example "BTN → Red " versus "BTN → Red (Disabled)".
                var status = rule.IsEnabled ? "" : "(Disabled)";
                var itemText = $"{rule.Prefix} → {rule.ColorName} {status}";
                // The prefix is kept as the item Key so DeleteAutoRule can recover it without
                // parsing the display text.
                _autoRulesList.Items.Add(new ListItem { Text = itemText, Key = rule.Prefix });
            }
        }

        private void SaveColor(object sender, EventArgs e)
        {
            // The null-conditional trim turns a null text into null and whitespace-only text into
            // an empty string, and both are rejected by the check below.
            var name = _nameBox.Text?.Trim();
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show(this, "Please enter a color name.", "Invalid Input", MessageBoxType.Warning);
                return;
            }

            // Check if color already exists
            var existingColorNames = ColorPresetStore.GetColors().Keys;
            // The trimmed name is compared against the store's existing keys, so "Red " typed with
            // a trailing space matches an existing "Red".
            if (existingColorNames.Contains(name))
            {
                var result = MessageBox.Show(this,
                    $"A color named '{name}' already exists. Do you want to override it?",
                    "Color Exists",
                    MessageBoxButtons.YesNo,
                    MessageBoxType.Question);

                // Any answer but Yes, including closing the box, leaves the stored color
                // unchanged.
                if (result != DialogResult.Yes)
                    return;
            }

            // Stores the picker's current value, including alpha since the picker allows it.
            ColorPresetStore.SaveColor(name, _colorPicker.Value);
            _nameBox.Text = "";
            // The full LoadData is needed rather than LoadColors alone, because LoadColors also
            // refreshes both color dropdowns so the new or changed color is offered for rules and
            // shortcuts.
            LoadData();
        }

        private void DeleteColor(object sender, EventArgs e)
        {
            if (_colorGrid.SelectedItem is ColorData colorData)
            {
                // The dialog is passed as owner for any warning the store shows. The lists are
                // reloaded afterwards whether or not the color was actually removed.
                ColorPresetStore.RemoveColorWithWarning(colorData.Name, this);
                LoadData();
            }
            else
            {
                MessageBox.Show(this, "Please select a color to delete.", "No Selection", MessageBoxType.Warning);
            }
        }

        private void OnColorSelected(object sender, EventArgs e)
        {
            if (_colorGrid.SelectedItem is ColorData colorData)
            {
                _colorPicker.Value = colorData.ToEtoColor();
                _nameBox.Text = colorData.Name;
            }
        }

        private void AddAutoRule(object sender, EventArgs e)
        {
            var prefix = _prefixBox.Text?.Trim();
            // Read before validation. An empty prefix is reported first even if no color is
            // selected.
            var colorName = _colorDropDown.SelectedColorName;

            if (string.IsNullOrEmpty(prefix))
            {
                MessageBox.Show(this, "Please enter a prefix.", "Invalid Input", MessageBoxType.Warning);
                return;
            }

            if (string.IsNullOrEmpty(colorName))
            {
                MessageBox.Show(this, "Please select a color.", "Invalid Input", MessageBoxType.Warning);
                return;
            }

            // Unlike SaveColor, no overwrite prompt is shown, so what happens for a prefix that
            // already has a rule is decided by the store.
            ColorPresetStore.AddAutoColorRule(prefix, colorName);
            _prefixBox.Text = "";
            // Only the rules list is reloaded, since adding a rule does not change colors or
            // shortcuts.
            LoadAutoRules();
        }

        private void DeleteAutoRule(object sender, EventArgs e)
        {
            // Only a ListItem selection is acted on. With nothing selected the warning below is
            // shown instead.
            if (_autoRulesList.SelectedValue is ListItem item)
            {
                var prefix = item.Key;
                var result = MessageBox.Show(this,
                    $"Delete auto rule for prefix '{prefix}'?",
                    "Confirm Delete",
                    MessageBoxButtons.YesNo,
                    MessageBoxType.Question);

                if (result == DialogResult.Yes)
                {
                    // Removes by the prefix stored in the item Key, the same value used when the
                    // item was built.
                    ColorPresetStore.RemoveAutoColorRule(prefix);
                    LoadAutoRules();
                }
            }
            else
            {
                MessageBox.Show(this, "Please select a rule to delete.", "No Selection", MessageBoxType.Warning);
            }
        }

        private void ExportSettings(object sender, EventArgs e)
        {
            var saveDialog = new SaveFileDialog
            {
                Title = "Export PigMent Settings",
                Filters = { new FileFilter("JSON Files", ".json") }
            };

            // Only an Ok result proceeds. A cancelled save dialog does nothing.
            if (saveDialog.ShowDialog(this) == DialogResult.Ok)
            {
                try
                {
                    // Any exception from the store is caught and shown with its message. Nothing
                    // is reloaded, since exporting does not change settings.
                    ColorPresetStore.ExportSettings(saveDialog.FileName);
                    MessageBox.Show(this, "Settings exported successfully!", "Export Complete", MessageBoxType.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Export failed: {ex.Message}", "Export Error", MessageBoxType.Error);
                }
            }
        }

        private void ImportSettings(object sender, EventArgs e)
        {
            var openDialog = new OpenFileDialog
            {
                Title = "Import PigMent Settings",
                Filters = { new FileFilter("JSON Files", ".json") }
            };

            if (openDialog.ShowDialog(this) == DialogResult.Ok)
            {
                // The overwrite confirmation is asked only after a file has been chosen, so
                // cancelling the file dialog never shows it.
                var result = MessageBox.Show(this,
                    "Importing will overwrite your current settings and cannot be undone. Are you sure you want to continue?",
                    "Confirm Import",
                    MessageBoxButtons.YesNo,
                    MessageBoxType.Warning);

                if (result == DialogResult.Yes)
                {
                    try
                    {
                        ColorPresetStore.ImportSettings(openDialog.FileName);
                        // Reloads every list and dropdown before the success message. If
                        // ImportSettings throws, this is skipped and the dialog keeps showing the
                        // previous data.
                        LoadData();
                        MessageBox.Show(this, "Settings imported successfully!", "Import Complete", MessageBoxType.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, $"Import failed: {ex.Message}", "Import Error", MessageBoxType.Error);
                    }
                }
            }
        }

        private void ShowConfigFolder(object sender, EventArgs e)
        {
            var configFolder = ColorPresetStore.GetConfigFolderPath();

            // Checks that the folder exists before launching a process, so a missing folder gets a
            // message showing its path instead of a failed launch.
            if (!Directory.Exists(configFolder))
            {
                MessageBox.Show(this, $"Config folder not found at:\n{configFolder}", "Folder Not Found", MessageBoxType.Warning);
                return;
            }

            try
            {
                // Any platform that is not macOS is given explorer.exe. The path is wrapped in
                // quotes so folders containing spaces reach the program as one argument.
                var psi = new ProcessStartInfo
                {
                    FileName = RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "open" : "explorer.exe", // macOS uses "open", Windows uses "explorer.exe"
                    Arguments = $"\"{configFolder}\"",
                    UseShellExecute = true
                };
                // A launch failure is caught below and reported with its message.
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"Failed to show config folder: {ex.Message}", "Error", MessageBoxType.Error);
            }
        }

        private Control CreateShortcutManagerPanel()
        {
            _shortcutColorDropDown = new ColorDropDownWithIcons();
            _shortcutKeyDropDown = new DropDown();
            _shortcutList = new ListBox();

            // Add F7 through F12 as available shortcut keys
            for (int i = 7; i <= 12; i++)
            {
                var keyText = $"F{i}";
                _shortcutKeyDropDown.Items.Add(new ListItem { Text = keyText, Key = keyText });
            }

            var assignButton = new Button { Text = "Assign Shortcut" };
            var removeButton = new Button { Text = "Remove Selected" };

            // Subscribe to button events
            assignButton.Click += AssignShortcut;
            removeButton.Click += RemoveShortcut;

            // Platform-specific instructions
            var isMac = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
            // Affects only the instruction text. The keys offered are the same on every platform.
            var modifierKey = isMac ? "Option" : "Alt";
            var instructions = $"Assign a color to a shortcut ({modifierKey}+F7–F12).";

            return new StackLayout
            {
                Padding = 10,
                Spacing = 10,
                Items =
                {
                    new Label { Text = instructions },
                    new TableLayout
                    {
                        Spacing = new Size(5, 5),
                        Rows =
                        {
                            new TableRow(new Label { Text = "Shortcut:" }, _shortcutKeyDropDown),
                            new TableRow(new Label { Text = "Color:" }, _shortcutColorDropDown)
                        }
                    },
                    new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 5,
                        Items = { assignButton, removeButton }
                    },
                    new Label { Text = "Current Assignments:" },
                    new StackLayoutItem(_shortcutList, HorizontalAlignment.Stretch, true)
                }
            };
        }

        private void LoadShortcutAssignments()
        {
            _shortcutList.Items.Clear();
            // Keys are sorted as strings, which orders them F10, F11, F12, F7, F8, F9 rather than
            // numerically.
            var assignments = ColorPresetStore.GetShortcutAssignments().OrderBy(kvp => kvp.Key).ToList();
            foreach (var kvp in assignments)
            {
                // The shortcut key is kept as Key so RemoveShortcut can pass it straight back to
                // the store.
                _shortcutList.Items.Add(new ListItem { Text = kvp.Key + " → " + kvp.Value, Key = kvp.Key });
            }
        }

        private void AssignShortcut(object sender, EventArgs e)
        {
            var colorName = _shortcutColorDropDown.SelectedColorName;
            // Null when no key is selected, which the empty check below reports.
            var selectedShortcutKey = (_shortcutKeyDropDown.SelectedValue as ListItem)?.Key;

            if (string.IsNullOrEmpty(colorName))
            {
                MessageBox.Show(this, "Please select a color.", "Invalid Input", MessageBoxType.Warning);
                return;
            }
            if (string.IsNullOrEmpty(selectedShortcutKey))
            {
                MessageBox.Show(this, "Please select a shortcut key.", "Invalid Input", MessageBoxType.Warning);
                return;
            }

            // Only the assignment list is reloaded, since a shortcut change does not affect colors
            // or rules.
            ColorPresetStore.SetShortcutAssignment(selectedShortcutKey, colorName);
            LoadShortcutAssignments();
        }

        private void RemoveShortcut(object sender, EventArgs e)
        {
            if (_shortcutList.SelectedValue is ListItem item)
            {
                // Removes by the key stored when the list was built. The list is rebuilt
                // afterwards, which also clears the selection.
                ColorPresetStore.RemoveShortcutAssignment(item.Key);
                LoadShortcutAssignments();
            }
            else
            {
                MessageBox.Show(this, "Please select an assignment to remove.", "No Selection", MessageBoxType.Warning);
            }
        }

        private void UnregisterEventHandlers()
        {
            // Remove event subscriptions to prevent cascading disposal attempts
            if (_colorGrid != null)
            {
                // Only the grid's SelectionChanged handler is detached here. The other handlers
                // stay attached to their controls.
                _colorGrid.SelectionChanged -= OnColorSelected;
            }

            // Other event handlers are managed internally by Eto
            // and will be disposed when their parents are disposed
        }

        protected override void Dispose(bool disposing)
        {
            // Detaching handlers and disposing the context menus happen only on explicit disposal,
            // when those objects can still be touched.
            if (disposing)
            {
                // Remove event subscriptions to prevent cascading disposal attempts
                UnregisterEventHandlers();

                // ContextMenus aren't Control widgets, so they won't be disposed automatically
                foreach (var contextMenu in _managedContextMenus)
                {
                    contextMenu.Dispose();
                }
                // Clearing the list means a second Dispose call finds no menus left to dispose
                // again.
                _managedContextMenus.Clear();
            }

            // Called on both the explicit and the non-explicit path, so base cleanup always runs
            // after this class's own cleanup.
            base.Dispose(disposing);
        }
    }
}
