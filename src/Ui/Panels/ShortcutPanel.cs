/*
 * Builds a panel for binding colors from a color library to the function keys F7 through F12, for
 * listing, editing and removing those bindings, and for importing or exporting them as JSON. The
 * constructor builds three sections. LoadLibraries then fills the library selector and the color
 * list, and LoadAssignments fills the assignment list from ShortcutStore. The field
 * _currentLibraryForShortcuts is the shared state: it decides which library's colors the color
 * drop-down shows, and which library new assignments are checked against and stored with. Each
 * successful change to ShortcutStore made here is followed by LoadAssignments, so the list
 * reflects the store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Newtonsoft.Json;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Shortcut;

namespace PigMent.Ui.Panels
{
    /// <summary>
    /// Stacks the input section, the assignment list and the import/export buttons vertically,
    /// stretched to the panel's width.
    /// </summary>
    public class ShortcutPanel : StackLayout
    {
        private readonly ColorDropDownWithIcons _colorDropDown;
        private readonly DropDown _keyDropDown;
        private readonly DropDown _libraryDropdown;
        private readonly ListBox _assignmentList;
        /// <summary>
        /// Library whose colors fill _colorDropDown and against which AssignShortcut validates and
        /// records new bindings. It starts as the store's active library and changes only through
        /// OnLibraryChanged. When it is null or empty, LoadLibraries leaves the selector with no
        /// selection.
        /// </summary>
        private string _currentLibraryForShortcuts;

        public ShortcutPanel()
        {
            // Panel base settings
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            Padding = 10;
            Spacing = 15;

            // Initialize controls
            _colorDropDown = new ColorDropDownWithIcons();
            _keyDropDown = new DropDown();
            _libraryDropdown = new DropDown { Width = 200 };
            _assignmentList = new ListBox();

            // Populate shortcut key dropdown
            for (int i = 7; i <= 12; i++)
            {
                // Six entries, F7 to F12, with Key equal to Text; that bare key string, without
                // the modifier keys named in the tip, is what ShortcutStore receives and what the
                // assignment list is keyed by.
                _keyDropDown.Items.Add(new ListItem { Text = $"F{i}", Key = $"F{i}" });
            }

            // Wire up events
            _libraryDropdown.SelectedIndexChanged += OnLibraryChanged;

            // Initialize current library to active library using non-deprecated property
            _currentLibraryForShortcuts = ColorStore.Instance.ActiveLibraryName;

            // Add UI sections
            Items.Add(CreateShortcutInputSection());
            Items.Add(CreateAssignmentsListSection());
            Items.Add(CreateImportExportSection());

            // Load initial data
            LoadLibraries();
            LoadAssignments();
        }

        private GroupBox CreateShortcutInputSection()
        {
            var section = new GroupBox
            {
                Text = "Assign New Shortcut",
                Padding = 10
            };

            var layout = new DynamicLayout
            {
                Padding = new Eto.Drawing.Padding(10),
                DefaultSpacing = new Eto.Drawing.Size(6, 6)
            };

            layout.BeginVertical();

            // Only the hint text depends on the platform; the keys offered and stored are the same
            // on every platform.
            var tip = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX)
                ? "Assign a color to a shortcut (Option+Shift+F7–F12)."
                : "Assign a color to a shortcut (Alt+Shift+F7–F12).";

            // Null horizontal scaling and no vertical scaling keep the hint at its natural height
            // above the form.
            layout.Add(new Label
            {
                Text = tip,
                Wrap = WrapMode.Word,
                TextAlignment = TextAlignment.Left
            }, null, false);

            layout.AddSeparateRow();

            var form = new TableLayout
            {
                Spacing = new Eto.Drawing.Size(6, 6),
                Padding = new Eto.Drawing.Padding(0),
                Rows =
                {
                    new TableRow(
                        new Label
                        {
                            Text = "Color Source:",
                            VerticalAlignment = VerticalAlignment.Center,
                            TextAlignment = TextAlignment.Left,
                            Width = 120
                        },
                        _libraryDropdown
                    ),
                    new TableRow(
                        new Label
                        {
                            Text = "Color:",
                            VerticalAlignment = VerticalAlignment.Center,
                            TextAlignment = TextAlignment.Left,
                            Width = 120
                        },
                        _colorDropDown
                    ),
                    new TableRow(
                        new Label
                        {
                            Text = "Shortcut:",
                            VerticalAlignment = VerticalAlignment.Center,
                            TextAlignment = TextAlignment.Left,
                            Width = 120
                        },
                        _keyDropDown
                    )
                }
            };

            layout.Add(form);
            layout.AddSeparateRow();

            var assignButton = new Button { Text = "Assign Shortcut", Width = 120 };
            assignButton.Click += AssignShortcut;

            // Put button on its own row so horizontal expansion never squeezes it
            layout.AddSeparateRow(null, assignButton);

            layout.EndVertical();
            section.Content = layout;
            return section;
        }

        private GroupBox CreateAssignmentsListSection()
        {
            var section = new GroupBox
            {
                Text = "Current Shortcut Assignments",
                Padding = 10
            };

            var layout = new DynamicLayout
            {
                Padding = new Eto.Drawing.Padding(10),
                DefaultSpacing = new Eto.Drawing.Size(6, 6)
            };

            layout.BeginVertical();
            // Vertical scaling lets the assignment list take the spare height of the section,
            // while the button row below stays compact.
            layout.Add(_assignmentList, null, true);
            layout.AddSeparateRow();

            var removeButton = new Button { Text = "Remove Selected" };
            removeButton.Click += RemoveShortcut;

            var editButton = new Button { Text = "Edit Selected" };
            editButton.Click += EditShortcut;

            var clearAllButton = new Button { Text = "Clear All Shortcuts" };
            clearAllButton.Click += ClearAllShortcuts;

            // Put action buttons on their own separate row
            layout.AddSeparateRow(removeButton, editButton, clearAllButton);
            layout.EndVertical();
            section.Content = layout;
            return section;
        }

        /// <summary>
        /// Rebuilds the library selector from ColorStore and then reloads the colors for
        /// _currentLibraryForShortcuts, without changing that field itself.
        /// </summary>
        private void LoadLibraries()
        {
            // Materialized once so the list of libraries is read a single time for the loop below.
            var allLibraries = ColorStore.Instance.ListLibraries().ToList();

            // avoid re-entrancy while updating items/selection
            _libraryDropdown.SelectedIndexChanged -= OnLibraryChanged;
            try
            {
                _libraryDropdown.Items.Clear();
                // Items are added as plain library names, so the selection below matches by that
                // same name.
                foreach (string library in allLibraries)
                {
                    _libraryDropdown.Items.Add(library);
                }

                // Select current library if one is set (avoid using deprecated Library property)
                if (!string.IsNullOrEmpty(_currentLibraryForShortcuts))
                {
                    _libraryDropdown.SelectedKey = _currentLibraryForShortcuts;
                }
            }
            finally
            {
                // Re-attached in finally so that an exception while filling the items cannot leave
                // the selector permanently disconnected from OnLibraryChanged.
                _libraryDropdown.SelectedIndexChanged += OnLibraryChanged;
            }

            // Refresh color dropdown for current library
            RefreshColorDropdown();
        }

        private void RefreshColorDropdown()
        {
            _colorDropDown.RefreshFromLibrary(_currentLibraryForShortcuts);
        }

        /// <summary>
        /// Rebuilds the list from scratch on every call, so repeated calls never duplicate entries.
        /// Keys sort as strings, so with F7 and F10 assigned the order is F10, then F7, because '1'
        /// sorts before '7'.
        /// </summary>
        public void LoadAssignments()
        {
            _assignmentList.Items.Clear();
            var assignments = ShortcutStore.Instance.GetAll();
            foreach (var kvp in assignments.OrderBy(kv => kv.Key))
            {
                // Validate that color still exists in library
                bool colorExists = ColorStore.Instance.TryGetColorFromLibrary(kvp.Value.Library, kvp.Value.ColorName, out _);
                string statusIndicator = colorExists ? "" : " (Color Missing)";
                string displayText = $"{kvp.Key} → {kvp.Value.ColorName} ({kvp.Value.Library}){statusIndicator}";

                _assignmentList.Items.Add(new ListItem
                {
                    Text = displayText,
                    Key = kvp.Key,
                    Tag = kvp.Value // Store the assignment data
                });
            }
        }

        /// <summary>
        /// Ignores a null selection and a reselection of the same library, so the color list is
        /// reloaded only on a real change. The assignment list is not reloaded, because each
        /// assignment carries its own library.
        /// </summary>
        private void OnLibraryChanged(object? sender, EventArgs e)
        {
            var selected = _libraryDropdown.SelectedKey;
            if (selected != null && selected != _currentLibraryForShortcuts)
            {
                _currentLibraryForShortcuts = selected;
                RefreshColorDropdown();
            }
        }

        private void RefreshColors(object? sender, EventArgs e)
        {
            RefreshColorDropdown();
            LoadAssignments(); // Refresh assignments to show updated color availability
        }

        /// <summary>
        /// Checks the inputs in a fixed order (color, key, existence in the current library), asks
        /// before overwriting a key that is already bound, and then stores the library's color data
        /// under the key.
        /// </summary>
        private void AssignShortcut(object? sender, EventArgs e)
        {
            // With no selection the cast yields null, and key becomes null, which the empty check
            // below catches.
            var selected = _keyDropDown.SelectedValue as ListItem;
            string key = selected?.Key;
            // Coalesced to an empty string so that a missing selection and an empty name fail the
            // same check.
            string colorName = _colorDropDown.SelectedColorName ?? "";

            // Validate inputs
            if (string.IsNullOrEmpty(colorName))
            {
                MessageBox.Show(this, "Please select a color.", "Invalid Input", MessageBoxType.Warning);
                return;
            }
            if (string.IsNullOrEmpty(key))
            {
                MessageBox.Show(this, "Please select a shortcut key.", "Invalid Input", MessageBoxType.Warning);
                return;
            }

            // Validate that the color exists in the current library
            if (!ColorStore.Instance.TryGetColorFromLibrary(_currentLibraryForShortcuts, colorName, out var colorData))
            {
                MessageBox.Show(this,
                    $"Color '{colorName}' does not exist in library '{_currentLibraryForShortcuts}'.",
                    "Color Not Found",
                    MessageBoxType.Warning);
                return;
            }

            try
            {
                // Check if shortcut already exists
                var existingAssignments = ShortcutStore.Instance.GetAll();
                // Only a clash on the key is checked; the same color may be bound to several keys.
                if (existingAssignments.ContainsKey(key))
                {
                    var result = MessageBox.Show(this,
                        $"Shortcut '{key}' is already assigned to '{existingAssignments[key].ColorName}'. Do you want to replace it?",
                        "Shortcut Exists",
                        MessageBoxButtons.YesNo,
                        MessageBoxType.Question);

                    // Answering No leaves the store and the list unchanged.
                    if (result != DialogResult.Yes) return;
                }

                // Assign the shortcut
                ShortcutStore.Instance.Set(key, colorData, _currentLibraryForShortcuts);
                // Runs only after Set returns, so a failed Set skips the refresh and goes to the
                // error message instead.
                LoadAssignments();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"Failed to assign shortcut: {ex.Message}", "Error", MessageBoxType.Error);
            }
        }

        /// <summary>
        /// Needs a selected row; it asks for confirmation, removes by the row's Key, and then
        /// reloads the list.
        /// </summary>
        private void RemoveShortcut(object? sender, EventArgs e)
        {
            var selected = _assignmentList.SelectedValue as ListItem;
            if (selected != null)
            {
                var result = MessageBox.Show(this,
                    $"Remove shortcut assignment for '{selected.Key}'?",
                    "Confirm Remove",
                    MessageBoxButtons.YesNo,
                    MessageBoxType.Question);

                if (result == DialogResult.Yes)
                {
                    try
                    {
                        ShortcutStore.Instance.Remove(selected.Key);
                        LoadAssignments();
                        MessageBox.Show(this, "Shortcut assignment removed successfully.", "Shortcut Removed", MessageBoxType.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, $"Failed to remove shortcut: {ex.Message}", "Error", MessageBoxType.Error);
                    }
                }
            }
            else
            {
                MessageBox.Show(this, "Please select an assignment to remove.", "No Selection", MessageBoxType.Warning);
            }
        }

        private void EditShortcut(object? sender, EventArgs e)
        {
            var selected = _assignmentList.SelectedValue as ListItem;
            // The pattern match also skips any row whose Tag is not a ColorShortcut, treating it
            // like no selection.
            if (selected != null && selected.Tag is ColorShortcut assignment)
            {
                ShowEditShortcutDialog(selected.Key, assignment);
            }
            else
            {
                MessageBox.Show(this, "Please select a shortcut assignment to edit.", "No Selection", MessageBoxType.Warning);
            }
        }

        /// <summary>
        /// An empty store gets an information message and no confirmation prompt; otherwise, after
        /// a Yes, every key is removed one at a time.
        /// </summary>
        private void ClearAllShortcuts(object? sender, EventArgs e)
        {
            var assignments = ShortcutStore.Instance.GetAll();
            if (!assignments.Any())
            {
                MessageBox.Show(this, "No shortcut assignments to clear.", "No Shortcuts", MessageBoxType.Information);
                return;
            }

            var result = MessageBox.Show(this,
                $"Are you sure you want to remove all {assignments.Count} shortcut assignments? This cannot be undone.",
                "Clear All Shortcuts",
                MessageBoxButtons.YesNo,
                MessageBoxType.Question);

            if (result == DialogResult.Yes)
            {
                try
                {
                    // Remove all shortcuts
                    foreach (var key in assignments.Keys.ToList())
                    {
                        ShortcutStore.Instance.Remove(key);
                    }

                    LoadAssignments();
                    MessageBox.Show(this, $"All {assignments.Count} shortcut assignments have been removed.", "Shortcuts Cleared", MessageBoxType.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Failed to clear shortcuts: {ex.Message}", "Error", MessageBoxType.Error);
                }
            }
        }

        /// <summary>
        /// Builds its own key, library and color controls, separate from the panel's, so editing
        /// never changes _currentLibraryForShortcuts or the panel's selections. The panel reloads
        /// only when the dialog is closed with true.
        /// </summary>
        private void ShowEditShortcutDialog(string currentShortcut, ColorShortcut shortcutData)
        {
            var dialog = new Dialog<bool>
            {
                Title = $"Edit Shortcut: {currentShortcut}",
                Padding = 20,
                Resizable = false,
                Width = 400
            };

            var libraryDropdown = new DropDown { Width = 200 };
            var colorDropdown = new ColorDropDownWithIcons();
            var keyDropdown = new DropDown { Width = 200 };

            // Populate shortcut key dropdown
            for (int i = 7; i <= 12; i++)
            {
                keyDropdown.Items.Add(new ListItem { Text = $"F{i}", Key = $"F{i}" });
            }

            // Set current values
            keyDropdown.SelectedKey = currentShortcut;

            // Initialize library dropdown
            var libraries = ColorStore.Instance.ListLibraries().ToList();
            foreach (string library in libraries)
            {
                libraryDropdown.Items.Add(library);
            }
            // Starts on the library stored with the assignment, not on the panel's current
            // library.
            libraryDropdown.SelectedKey = shortcutData.Library;

            // Wire up library change event
            libraryDropdown.SelectedIndexChanged += (s, args) =>
            {
                var selectedLibrary = libraryDropdown.SelectedKey;
                if (selectedLibrary != null)
                {
                    colorDropdown.RefreshFromLibrary(selectedLibrary);
                }
            };

            // Initialize color dropdown
            colorDropdown.RefreshFromLibrary(shortcutData.Library);
            // Must follow RefreshFromLibrary, because the color can only be selected once the
            // library's colors have been loaded.
            colorDropdown.SetSelectedColorName(shortcutData.ColorName, shortcutData.Library);

            var okButton = new Button
            {
                Text = "Save"
            };
            var cancelButton = new Button { Text = "Cancel" };

            // Validates in the order key, library, color, and then existence in the chosen
            // library. Any failure shows a warning and keeps the dialog open so the user can
            // correct it.
            okButton.Click += (s, args) =>
            {
                var selected = keyDropdown.SelectedValue as ListItem;
                string newKey = selected?.Key;
                string newLibrary = libraryDropdown.SelectedKey;
                string newColorName = colorDropdown.SelectedColorName;

                if (string.IsNullOrEmpty(newKey))
                {
                    MessageBox.Show(this, "Please select a shortcut key.", "Invalid Input", MessageBoxType.Warning);
                    return;
                }
                if (string.IsNullOrEmpty(newLibrary))
                {
                    MessageBox.Show(this, "Please select a library.", "Invalid Input", MessageBoxType.Warning);
                    return;
                }
                if (string.IsNullOrEmpty(newColorName))
                {
                    MessageBox.Show(this, "Please select a color.", "Invalid Input", MessageBoxType.Warning);
                    return;
                }

                // Validate that the color exists in the selected library
                if (!ColorStore.Instance.TryGetColorFromLibrary(newLibrary, newColorName, out var colorData))
                {
                    MessageBox.Show(this,
                        $"Color '{newColorName}' does not exist in library '{newLibrary}'.",
                        "Color Not Found",
                        MessageBoxType.Warning);
                    return;
                }

                try
                {
                    // Remove old shortcut if key changed
                    if (newKey != currentShortcut)
                    {
                        ShortcutStore.Instance.Remove(currentShortcut);
                    }

                    // Add new/updated shortcut
                    ShortcutStore.Instance.Set(newKey, colorData, newLibrary);

                    // Closing with true makes ShowModal below return true, which triggers the
                    // reload and the success message. An exception skips this call and keeps the
                    // dialog open.
                    dialog.Close(true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Failed to update shortcut: {ex.Message}", "Error", MessageBoxType.Error);
                }
            };

            cancelButton.Click += (s, args) => dialog.Close(false);

            dialog.Content = new StackLayout
            {
                Spacing = 15,
                Items =
                {
                    new TableLayout
                    {
                        Spacing = new Eto.Drawing.Size(10, 10),
                        Rows =
                        {
                            new TableRow("Shortcut Key:", keyDropdown),
                            new TableRow("Library:", libraryDropdown),
                            new TableRow("Color:", colorDropdown)
                        }
                    },
                    new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 10,
                        Items = { okButton, cancelButton }
                    }
                }
            };

            // Blocks until Save or Cancel closes the dialog, and returns the value passed to
            // Close.
            if (dialog.ShowModal(this))
            {
                LoadAssignments();
                MessageBox.Show(this, "Shortcut assignment updated successfully.", "Shortcut Updated", MessageBoxType.Information);
            }
        }

        /// <summary>
        /// Places the import and export buttons side by side as the panel's last section.
        /// </summary>
        private StackLayout CreateImportExportSection()
        {
            var importButton = new Button { Text = "Import Shortcuts" };
            var exportButton = new Button { Text = "Export Shortcuts" };

            importButton.Click += ImportShortcuts;
            exportButton.Click += ExportShortcuts;

            return new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Items = { importButton, exportButton }
            };
        }

        /// <summary>
        /// Writes all stored assignments as indented JSON, wrapped with a version number of 1. Only
        /// the assignment values are written, so each ColorShortcut's own Shortcut field carries
        /// its key, which ImportShortcuts reads back.
        /// </summary>
        private void ExportShortcuts(object? sender, EventArgs e)
        {
            var saveDialog = new SaveFileDialog
            {
                Filters = { new FileDialogFilter("JSON Files", ".json") },
                Title = "Export Shortcut Assignments"
            };

            // Cancelling the file dialog does nothing. Write errors are reported in a message box
            // and leave the store untouched.
            if (saveDialog.ShowDialog(this) == DialogResult.Ok)
            {
                try
                {
                    var exportData = new ShortcutFileDto
                    {
                        Version = 1,
                        Shortcuts = ShortcutStore.Instance.GetAll().Values.ToList()
                    };

                    string json = JsonConvert.SerializeObject(exportData, Formatting.Indented);
                    File.WriteAllText(saveDialog.FileName, json);

                    MessageBox.Show(this, "Shortcuts exported successfully.", "Export Complete", MessageBoxType.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Failed to export shortcuts: {ex.Message}", "Error", MessageBoxType.Error);
                }
            }
        }

        /// <summary>
        /// Replaces, rather than merges, every stored shortcut with the file's entries whose color
        /// can be found. For example, a file with three entries, one of them with a missing color,
        /// prompts once; Yes leaves two shortcuts in the store, and No changes nothing.
        /// </summary>
        private void ImportShortcuts(object? sender, EventArgs e)
        {
            var openDialog = new OpenFileDialog
            {
                Filters = { new FileDialogFilter("JSON Files", ".json") },
                Title = "Import Shortcut Assignments"
            };

            if (openDialog.ShowDialog(this) == DialogResult.Ok)
            {
                try
                {
                    string json = File.ReadAllText(openDialog.FileName);
                    // An empty file deserializes to null, which the check below turns into the
                    // format error.
                    var importData = JsonConvert.DeserializeObject<ShortcutFileDto>(json);

                    if (importData?.Shortcuts == null)
                    {
                        // Thrown so that the shared catch below reports it the same way as read
                        // and parse errors.
                        throw new Exception("Invalid shortcut file format.");
                    }

                    // Ask before replacing the shortcuts when some colors can't be found
                    var missing = importData.Shortcuts
                        .Where(s => !ColorStore.Instance.TryGetColorFromLibrary(s.Library, s.ColorName, out _))
                        .Select(s => $"{s.Shortcut} → {s.ColorName} ({s.Library})").ToList();
                    // The prompt appears only when at least one color is missing; when none is
                    // missing, the import goes ahead without asking.
                    if (missing.Any() && MessageBox.Show(this, $"These colors were not found, so their shortcuts will be skipped:\n{string.Join("\n", missing)}\n\nDo you want to replace your shortcuts with the others?",
                            "Colors Not Found", MessageBoxButtons.YesNo, MessageBoxType.Question) != DialogResult.Yes)
                        return;

                    // Clear existing shortcuts
                    foreach (var key in ShortcutStore.Instance.GetAll().Keys.ToList())
                    {
                        ShortcutStore.Instance.Remove(key);
                    }

                    // Import new shortcuts
                    foreach (var shortcut in importData.Shortcuts)
                    {
                        // Get the actual color data from the library
                        if (ColorStore.Instance.TryGetColorFromLibrary(shortcut.Library, shortcut.ColorName, out var colorData))
                        {
                            ShortcutStore.Instance.Set(shortcut.Shortcut, colorData, shortcut.Library);
                        }
                    }

                    // By this point the old shortcuts were already cleared, so the refresh shows
                    // only the imported ones.
                    LoadAssignments();
                    MessageBox.Show(this, "Shortcuts imported successfully.", "Import Complete", MessageBoxType.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Failed to import shortcuts: {ex.Message}", "Error", MessageBoxType.Error);
                }
            }
        }

        /// <summary>
        /// For outside callers after the library set changes: it rebuilds the selector and colors,
        /// then rechecks which assignments have missing colors.
        /// </summary>
        public void RefreshLibraries()
        {
            LoadLibraries();
            LoadAssignments();
        }

        /// <summary>
        /// For outside callers after colors change within libraries; the selected library stays the
        /// same.
        /// </summary>
        public void RefreshColors()
        {
            RefreshColorDropdown();
            LoadAssignments();
        }
    }
}
