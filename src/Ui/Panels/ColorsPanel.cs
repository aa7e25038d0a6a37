/*
 * Builds a scrolling settings panel for managing named color presets grouped into libraries, with
 * every read and write going through the shared ColorStore.Instance. The store holds the active
 * library. The dropdown, the color grid and the export grid are rebuilt from the store by
 * LoadLibraries, RefreshLibraryIndicators and LoadColors after each change. Button handlers check
 * their input, call one or more store operations inside try/catch, reload the affected views and
 * report failures in message boxes. Choosing a library in the dropdown makes it active in the
 * store, and selecting a grid row copies that color into the picker and name box for editing or
 * overwriting.
 */
using Eto.Drawing;
using Eto.Forms;
using PigmentsCore.Domains.Colors;
using System;
using System.IO;
using System.Linq;

namespace PigMent.Ui.Panels
{
    /// <summary>
    /// Scrollable host for the three stacked group boxes, so they remain reachable when the panel
    /// is shorter than their combined height.
    /// </summary>
    public class ColorsPanel : Scrollable
    {
        // Color Management
        private readonly ColorPicker _colorPicker;
        /// <summary>
        /// Shared by saving and by grid selection: selecting a row fills it with that color's name,
        /// so pressing Save Color on an unchanged name leads to the override prompt.
        /// </summary>
        private readonly TextBox _nameBox;

        // Library Management  
        private readonly DropDown _libraryDropdown;
        /// <summary>
        /// Read only by CreateLibrary, which clears it after a successful create.
        /// </summary>
        private readonly TextBox _newLibraryNameBox;
        /// <summary>
        /// Read only by RenameLibrary, where its trimmed text becomes the new name of the active
        /// library; it is cleared after a successful rename.
        /// </summary>
        private readonly TextBox _renameLibraryBox;

        // Export/Import
        private readonly GridView<LibraryItem> _exportLibraryGrid;

        // Unified color display
        private readonly GridView<ColorData> _colorGrid;


        /// <summary>
        /// Order matters here. The store is refreshed from file before any view reads it, and both
        /// grids exist before CreateMainLayout places them. Handlers are attached before
        /// LoadLibraries, so selecting the active key there reaches OnLibraryChanged, which ignores
        /// it because it already matches the active library.
        /// </summary>
        public ColorsPanel()
        {
            // Initialize color store on panel creation
            ColorStore.Instance.RefreshAllLibsFromFile();

            // Color Management Controls
            _colorPicker = new ColorPicker { AllowAlpha = true, Value = Eto.Drawing.Colors.White };
            _nameBox = new TextBox { PlaceholderText = "Enter color name..." };

            // Library Management Controls
            _libraryDropdown = new DropDown { Width = 200 };
            _newLibraryNameBox = new TextBox { PlaceholderText = "New library name..." };
            _renameLibraryBox = new TextBox { PlaceholderText = "Rename to..." };

            // Unified color display
            _colorGrid = CreateColorGrid();
            _colorGrid.SelectionChanged += OnColorSelected;

            // Export/Import
            _exportLibraryGrid = CreateExportLibraryGrid();

            // Event handlers
            _libraryDropdown.SelectedIndexChanged += OnLibraryChanged;

            // The layout is built before loading, so the dropdown and grids it contains are
            // already placed when their items are filled.
            Content = CreateMainLayout();
            // LoadLibraries also fills the export grid through RefreshLibraryIndicators, so only
            // the color grid needs a separate load.
            LoadLibraries();
            LoadColors();
        }

        /// <summary>
        /// Stacks the three sections top to bottom. Only the color section has expand set, so it
        /// takes any extra vertical space while the library and export sections keep their natural
        /// height.
        /// </summary>
        private Control CreateMainLayout()
        {
            var mainLayout = new StackLayout
            {
                Orientation = Orientation.Vertical,
                Spacing = 16,
                Items =
                {
                    new StackLayoutItem(CreateLibraryManagementSection(), HorizontalAlignment.Stretch),
                    new StackLayoutItem(CreateColorManagementSection(), HorizontalAlignment.Stretch, expand: true),
                    new StackLayoutItem(CreateImportExportSection(), HorizontalAlignment.Stretch)
                }
            };
            return mainLayout;
        }

        private GroupBox CreateLibraryManagementSection()
        {
            var groupBox = new GroupBox
            {
                Text = "Library Management",
                Padding = 10
            };

            DynamicLayout dynamicLayout = new DynamicLayout()
            {
                Padding = new Padding(10),
                DefaultSpacing = new Size(6, 6)
            };

            // One vertical block holding a single TableLayout; the table provides the label and
            // control alignment.
            dynamicLayout.BeginVertical();


            var createLibButton = new Button { Text = "Create", Width = 80 };
            createLibButton.Click += CreateLibrary;

            var renameLibButton = new Button { Text = "Rename", Width = 80 };
            renameLibButton.Click += RenameLibrary;

            // Delete and Clone act on the store's active library, not on any selection in the
            // export grid.
            var deleteLibButton = new Button { Text = "Delete Library" };
            deleteLibButton.Click += DeleteLibrary;

            var cloneLibButton = new Button { Text = "Clone Library" };
            cloneLibButton.Click += CloneLibrary;

            // Four rows with fixed 120-wide labels, so the controls in the second column line up.
            // In the create and rename rows the text box expands while the 80-wide button keeps
            // its width.
            var tableLayout = new TableLayout
            {
                Spacing = new Size(6, 10),
                Rows =
                {
                    new TableRow(new Label { Text = "Active Library:", TextAlignment = TextAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Width = 120 }, _libraryDropdown),
                    new TableRow(new Label { Text = "Create Library:", TextAlignment = TextAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Width = 120 },
                        new StackLayout { Orientation = Orientation.Horizontal, Spacing = 5, Items = { new StackLayoutItem(_newLibraryNameBox, expand: true), createLibButton } }),
                    new TableRow(new Label { Text = "Rename Library:", TextAlignment = TextAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Width = 120 },
                        new StackLayout { Orientation = Orientation.Horizontal, Spacing = 5, Items = { new StackLayoutItem(_renameLibraryBox, expand: true), renameLibButton } }),
                    new TableRow(new Label { Text = "Actions:", TextAlignment = TextAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Width = 120 },
                        new StackLayout { Orientation = Orientation.Horizontal, Spacing = 5, Items = { deleteLibButton, cloneLibButton } })
                }
            };
            dynamicLayout.Add(tableLayout);
            dynamicLayout.EndVertical();
            groupBox.Content = dynamicLayout;
            return groupBox;
        }

        private GroupBox CreateColorManagementSection()
        {
            var groupBox = new GroupBox
            {
                Text = "Color Management",
                Padding = 10
            };

            var layout = new StackLayout { Spacing = 10 };

            // Controls
            var controlsSection = CreateLabeledInputSection(
                ("Color:", _colorPicker),
                ("Name:", _nameBox));

            // Save writes the picker value under the typed name, while Delete and Rename act on
            // the grid's selected row instead.
            var saveButton = new Button { Text = "Save Color" };
            saveButton.Click += SaveColor;

            var deleteButton = new Button { Text = "Delete Selected" };
            deleteButton.Click += DeleteColor;

            var renameButton = new Button { Text = "Rename Selected" };
            renameButton.Click += RenameColor;

            var buttonRow = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5,
                Items =
                {
                    new StackLayoutItem(saveButton),
                    new StackLayoutItem(deleteButton),
                    new StackLayoutItem(renameButton)
                }
            };


            // Layout
            layout.Items.Add(new Label { Text = "Pick a color and give it a name to save it as a preset." });
            layout.Items.Add(controlsSection);
            layout.Items.Add(buttonRow);
            // The grid is the only expanding item, so it fills whatever height this section
            // receives from the main layout.
            layout.Items.Add(new StackLayoutItem(_colorGrid, HorizontalAlignment.Stretch, expand: true));
                

            groupBox.Content = layout;
            return groupBox;
        }

        /// <summary>
        /// Export works from the multi-select library grid, while import and preview each open
        /// their own file chooser.
        /// </summary>
        private GroupBox CreateImportExportSection()
        {
            var groupBox = new GroupBox
            {
                Text = "Export / Import",
                Padding = 10
            };

            var layout = new StackLayout { Spacing = 10 };

            var exportButton = new Button { Text = "Export Selected" };
            exportButton.Click += ExportLibraries;

            var exportAllButton = new Button { Text = "Export All" };
            exportAllButton.Click += ExportAllLibraries;

            var buttonRow = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5,
                Items =
                {
                    new StackLayoutItem(exportButton),
                    new StackLayoutItem(exportAllButton)
                }
            };

            var importButton = new Button { Text = "Import Libraries" };
            importButton.Click += ImportLibraries;

            var previewButton = new Button { Text = "Preview Import File" };
            previewButton.Click += PreviewImportFile;

            var importRow = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5,
                Items =
                {
                    new StackLayoutItem(importButton),
                    new StackLayoutItem(previewButton)
                }
            };

            layout.Items.Add(new Label { Text = "Select libraries to export:" });
            // expand: false keeps the library grid at its natural height, so the button rows below
            // stay directly under it.
            layout.Items.Add(new StackLayoutItem(_exportLibraryGrid, HorizontalAlignment.Stretch, expand: false));
            layout.Items.Add(buttonRow);
            layout.Items.Add(importRow);

            groupBox.Content = layout;
            return groupBox;
        }

        /// <summary>
        /// Two columns, a painted swatch and the name. Single selection matches DeleteColor and
        /// RenameColor, which act on one SelectedItem.
        /// </summary>
        private GridView<ColorData> CreateColorGrid()
        {
            var grid = new GridView<ColorData>
            {
                ShowHeader = true,
                AllowMultipleSelection = false,
                RowHeight = 32,
                GridLines = GridLines.Both
            };

            // Color swatch cell
            var colorCell = new DrawableCell();
            colorCell.Paint += (sender, e) =>
            {
                // A row without a ColorData item paints a white swatch instead of failing.
                var colorData = e.Item as ColorData;
                var color = colorData != null ? colorData.ToEtoColor() : Eto.Drawing.Colors.White;
                var bounds = e.ClipRectangle;
                // Insets the swatch 6 px on every side. A 60 x 32 clip area, for example, gives a
                // 48 x 20 swatch starting 6 px right and 6 px down from the clip origin.
                var swatch = new RectangleF(bounds.X + 6f, bounds.Y + 6f, bounds.Width - 12f, bounds.Height - 12f);
                // The brush and pens are disposed when this paint call ends, because the handler
                // runs once per visible cell on every repaint.
                using var brush = new SolidBrush(color);
                using var lightPen = new Pen(Eto.Drawing.Colors.White, 1f);
                using var darkPen = new Pen(Eto.Drawing.Colors.DarkGray, 1f);
                e.Graphics.FillRectangle(brush, swatch);
                e.Graphics.DrawRectangle(lightPen, swatch);
                e.Graphics.DrawRectangle(darkPen, swatch);
            };

            // Color circle column
            grid.Columns.Add(new GridColumn
            {
                HeaderText = "Color",
                Width = 60,
                DataCell = colorCell,
                Resizable = false,
                AutoSize = false
            });

            // Name column
            grid.Columns.Add(new GridColumn
            {
                HeaderText = "Name",
                DataCell = new TextBoxCell { Binding = Binding.Property((ColorData c) => c.Name) },
                Resizable = false,
                AutoSize = true
            });

            return grid;
        }

        /// <summary>
        /// Multiple selection lets ExportLibraries send several library names in one call. Its rows
        /// are LibraryItem objects supplied by RefreshLibraryIndicators.
        /// </summary>
        private GridView<LibraryItem> CreateExportLibraryGrid()
        {
            var grid = new GridView<LibraryItem>
            {
                ShowHeader = true,
                AllowMultipleSelection = true,
                RowHeight = 24,
                GridLines = GridLines.Both
            };

            grid.Columns.Add(new GridColumn
            {
                HeaderText = "Library Name",
                DataCell = new TextBoxCell { Binding = Binding.Property((LibraryItem r) => r.Name) },
                AutoSize = true
            });

            grid.Columns.Add(new GridColumn
            {
                HeaderText = "Colors",
                DataCell = new TextBoxCell { Binding = Binding.Property((LibraryItem r) => r.ColorCount.ToString()) },
                Width = 60,
                Resizable = false
            });

            // The active library is marked with a star, and every other row shows an empty cell.
            grid.Columns.Add(new GridColumn
            {
                HeaderText = "Active",
                DataCell = new TextBoxCell { Binding = Binding.Property((LibraryItem r) => r.IsActive ? "★" : "") },
                Width = 50,
                Resizable = false
            });

            return grid;
        }

        /// <summary>
        /// Adds one table row per (Label, Input) pair in the given order, with the label on the
        /// left and the control on the right. An empty call gives an empty table.
        /// </summary>
        private TableLayout CreateLabeledInputSection(params (string Label, Control Input)[] rows)
        {
            var layout = new TableLayout
            {
                Spacing = new Size(5, 5)
            };

            foreach (var (label, input) in rows)
            {
                layout.Rows.Add(new TableRow(
                    new Label { Text = label },
                    input
                ));
            }

            return layout;
        }

        /// <summary>
        /// Rebuilds the dropdown from the store's library list, reselects the active library by
        /// key, and then refreshes the export grid.
        /// </summary>
        public void LoadLibraries()
        {
            var libraries = ColorStore.Instance.ListLibraries().ToList();
            var activeLibrary = ColorStore.Instance.ActiveLibraryName;

            // Clearing first prevents duplicate entries, because this runs again after every
            // library or color change in the handlers below.
            _libraryDropdown.Items.Clear();

            foreach (var lib in libraries)
            {
                // Items are added as plain strings, so selecting by key below relies on each
                // item's key matching its library name.
                _libraryDropdown.Items.Add(lib);
            }

            // A null or empty active name leaves the dropdown without a selection.
            if (!string.IsNullOrEmpty(activeLibrary))
            {
                // Because this key equals the store's active name, OnLibraryChanged does not load
                // the library again when the selection event fires.
                _libraryDropdown.SelectedKey = activeLibrary;
            }

            // Update library grid with indicators
            RefreshLibraryIndicators();
        }

        /// <summary>
        /// Builds one LibraryItem per library name with its color count and active flag, and
        /// replaces the export grid's data store with the whole new list.
        /// </summary>
        private void RefreshLibraryIndicators()
        {
            var libraries = ColorStore.Instance.ListLibraries().ToList();
            var activeLibrary = ColorStore.Instance.ActiveLibraryName;

            var libraryItems = libraries.Select(lib =>
            {
                var allLibs = ColorStore.Instance.GetAllLibraries();
                // A listed name with no entry in GetAllLibraries gets a count of 0 rather than
                // throwing. For example, libraries A and B where only A holds 3 colors show 3 and
                // 0.
                var colorCount = allLibs.ContainsKey(lib) ? allLibs[lib].Count : 0;

                return new LibraryItem
                {
                    Name = lib,
                    ColorCount = colorCount,
                    IsActive = lib == activeLibrary,
                };
            }).ToList();

            _exportLibraryGrid.DataStore = libraryItems;
        }

        /// <summary>
        /// Shows every color returned by GetAllColors, sorted by Name so the row order stays the
        /// same across reloads.
        /// </summary>
        public void LoadColors()
        {
            var allColors = ColorStore.Instance.GetAllColors();
            var colors = allColors.Values.OrderBy(c => c.Name).ToList();

            _colorGrid.DataStore = colors;
            // Called after the data store is replaced, so the painted swatch cells and the row
            // layout are redrawn for the new list.
            _colorGrid.Invalidate();
            _colorGrid.UpdateLayout();
        }

        /// <summary>
        /// Makes the chosen library active in the store, then reloads the colors and the star
        /// column. A null key, or one equal to the current active name, is ignored; this keeps
        /// LoadLibraries' own reselection from loading the library a second time.
        /// </summary>
        private void OnLibraryChanged(object sender, EventArgs e)
        {
            var selectedLibrary = _libraryDropdown.SelectedKey;
            if (selectedLibrary != null && selectedLibrary != ColorStore.Instance.ActiveLibraryName)
            {
                try
                {
                    ColorStore.Instance.LoadLibrary(selectedLibrary);
                    LoadColors();
                    RefreshLibraryIndicators();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Failed to load library: {ex.Message}", "Error", MessageBoxType.Error);
                }
            }
        }

        /// <summary>
        /// Trims the name. Empty or whitespace-only input stops with a warning before the store is
        /// touched.
        /// </summary>
        private void CreateLibrary(object sender, EventArgs e)
        {
            var libraryName = _newLibraryNameBox.Text?.Trim();
            if (string.IsNullOrEmpty(libraryName))
            {
                MessageBox.Show(this, "Please enter a library name.", "Invalid Input", MessageBoxType.Warning);
                return;
            }

            try
            {
                // Any exception the store throws here, for example over the name, is shown by the
                // catch below, and the text box keeps its text.
                ColorStore.Instance.CreateLibrary(libraryName);
                _newLibraryNameBox.Text = string.Empty;
                LoadLibraries();
                // Setting the key after the reload raises OnLibraryChanged, which makes the new
                // library active and loads its colors.
                _libraryDropdown.SelectedKey = libraryName; // Switch to the new library
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"Failed to create library: {ex.Message}", "Error", MessageBoxType.Error);
            }
        }

        /// <summary>
        /// Renames the active library in three steps. CopyLibrary writes the colors under the new
        /// name, LoadLibrary makes that copy active, and only then is the old library deleted. An
        /// exception at any step skips the steps after it, so a failed copy deletes nothing.
        /// </summary>
        private void RenameLibrary(object sender, EventArgs e)
        {
            var newName = _renameLibraryBox.Text?.Trim();
            var currentLibrary = ColorStore.Instance.ActiveLibraryName;

            if (string.IsNullOrEmpty(newName))
            {
                MessageBox.Show(this, "Please enter a new library name.", "Invalid Input", MessageBoxType.Warning);
                return;
            }

            // An existing name stops the rename before CopyLibrary is called, so an existing
            // library is not used as the copy target.
            if (ColorStore.Instance.LibraryExists(newName))
            {
                MessageBox.Show(this, $"A library named '{newName}' already exists.", "Name Conflict", MessageBoxType.Warning);
                return;
            }

            try
            {
                // Create new library by copying colors from current
                ColorStore.Instance.CopyLibrary(currentLibrary, newName);

                // Switch to new library and delete old one
                ColorStore.Instance.LoadLibrary(newName);
                ColorStore.Instance.DeleteLibrary(currentLibrary);

                _renameLibraryBox.Text = string.Empty;
                // Rebuilds the dropdown and export grid so the old name disappears and the new
                // active name is selected.
                LoadLibraries();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to rename library: {ex.Message}", "Error", MessageBoxType.Error);
            }
        }

        /// <summary>
        /// Refuses to delete the default library or the last remaining library, asks for
        /// confirmation, then deletes the active library and reloads all three views.
        /// </summary>
        private void DeleteLibrary(object sender, EventArgs e)
        {
            var currentLibrary = ColorStore.Instance.ActiveLibraryName;
            var libraries = ColorStore.Instance.ListLibraries();

            // The default-library check runs first, so the default library gets its own message
            // even when it is also the only library.
            if (currentLibrary == ColorStore.DefaultLibraryName)
            {
                MessageBox.Show(this, "The DefaultColorLib cannot be deleted.", "Cannot Delete", MessageBoxType.Warning);
                return;
            }

            // For example, a store holding a single library stops here without showing the
            // confirmation prompt.
            if (libraries.Count <= 1)
            {
                MessageBox.Show(this, "Cannot delete the last remaining library.", "Cannot Delete", MessageBoxType.Warning);
                return;
            }

            var result = MessageBox.Show(this,
                $"Are you sure you want to delete the library '{currentLibrary}'? This cannot be undone.",
                "Confirm Delete",
                MessageBoxButtons.YesNo,
                MessageBoxType.Question);

            if (result == DialogResult.Yes)
            {
                try
                {
                    ColorStore.Instance.DeleteLibrary(currentLibrary);
                    LoadLibraries();
                    // Colors are reloaded as well, since the active library the store reports may
                    // differ once the old one is gone.
                    LoadColors();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to delete library: {ex.Message}", "Error", MessageBoxType.Error);
                }
            }
        }

        /// <summary>
        /// Copies the active library under the first free name. For an active library named Warm it
        /// tries Warm_Copy, then Warm_Copy_1, Warm_Copy_2 and so on. The active library does not
        /// change after cloning.
        /// </summary>
        private void CloneLibrary(object sender, EventArgs e)
        {
            var currentLibrary = ColorStore.Instance.ActiveLibraryName;
            var newName = $"{currentLibrary}_Copy";
            var counter = 1;

            // Find a unique name
            while (ColorStore.Instance.LibraryExists(newName))
            {
                // counter++ uses the old value, so numbering starts at 1.
                newName = $"{currentLibrary}_Copy_{counter++}";
            }

            try
            {
                ColorStore.Instance.CopyLibrary(currentLibrary, newName);
                LoadLibraries();
                MessageBox.Show($"Library cloned as '{newName}'.", "Clone Successful", MessageBoxType.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to clone library: {ex.Message}", "Error", MessageBoxType.Error);
            }
        }

        /// <summary>
        /// Saves the picker's color, alpha included, under the trimmed name. An existing name asks
        /// before overwriting, and any answer other than Yes leaves the store untouched.
        /// </summary>
        private void SaveColor(object sender, EventArgs e)
        {
            var colorName = _nameBox.Text?.Trim();
            if (string.IsNullOrEmpty(colorName))
            {
                MessageBox.Show(this, "Please enter a color name.", "Invalid Input", MessageBoxType.Warning);
                return;
            }

            // Duplicates are found by exact key lookup in the dictionary returned by GetAllColors.
            var existingColors = ColorStore.Instance.GetAllColors();
            if (existingColors.ContainsKey(colorName))
            {
                var result = MessageBox.Show(this,
                    $"A color named '{colorName}' already exists. Override?",
                    "Color Exists",
                    MessageBoxButtons.YesNo,
                    MessageBoxType.Information);

                if (result != DialogResult.Yes)
                    return;
            }

            // The same name is used as the store key and inside the ColorData, so the grid label
            // and later lookups by name agree.
            var color = ColorData.FromEtoColor(_colorPicker.Value, colorName);
            ColorStore.Instance.SaveColor(colorName, color);

            // Clear name input for next save
            _nameBox.Text = string.Empty;

            LoadColors();
            // LoadLibraries rebuilds the export grid, whose Colors column changes after a save.
            LoadLibraries(); // Refresh to update color counts
        }

        /// <summary>
        /// Deletes the grid's selected color after a Yes answer. With no selection, only a warning
        /// is shown.
        /// </summary>
        private void DeleteColor(object sender, EventArgs e)
        {
            var selectedColor = _colorGrid.SelectedItem;
            if (selectedColor != null)
            {
                var result = MessageBox.Show(this,
                    $"Are you sure you want to delete the color '{selectedColor.Name}'?",
                    "Confirm Delete",
                    MessageBoxButtons.YesNo,
                    MessageBoxType.Question);

                if (result == DialogResult.Yes)
                {
                    // Deleted by name, which is the same key used when saving.
                    ColorStore.Instance.DeleteColor(selectedColor.Name);
                    LoadColors();
                    LoadLibraries(); // Refresh to update color counts
                }
            }
            else
            {
                MessageBox.Show(this, "Please select a color to delete.", "No Selection", MessageBoxType.Warning);
            }
        }

        /// <summary>
        /// Renames the selected color through a small modal dialog. The dialog result is the
        /// trimmed text on OK or null on Cancel. A null, empty or unchanged name does nothing.
        /// </summary>
        private void RenameColor(object sender, EventArgs e)
        {
            var selectedColor = _colorGrid.SelectedItem;
            if (selectedColor != null)
            {
                // Create a combined dialog with inline editing
                var dialog = new Dialog<string>
                {
                    Title = "Rename Color",
                    Padding = 10,
                    Resizable = false
                };

                var nameBox = new TextBox
                {
                    Text = selectedColor.Name,
                    Width = 200
                };

                var okButton = new Button { Text = "OK" };
                var cancelButton = new Button { Text = "Cancel" };

                // Closing with the trimmed text makes it the value returned by ShowModal below.
                okButton.Click += (s, args) => dialog.Close(nameBox.Text?.Trim());
                cancelButton.Click += (s, args) => dialog.Close(null);

                dialog.Content = new StackLayout
                {
                    Spacing = 10,
                    Items =
                    {
                        new Label { Text = "New color name:" },
                        nameBox,
                        new StackLayout
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 5,
                            Items = { okButton, cancelButton }
                        }
                    }
                };

                var newName = dialog.ShowModal(this);

                if (!string.IsNullOrEmpty(newName) && newName != selectedColor.Name)
                {
                    try
                    {
                        // A false return is reported as a likely name clash, while exceptions are
                        // shown with their own message in the catch below.
                        var success = ColorStore.Instance.RenameColor(selectedColor.Name, newName);
                        if (success)
                        {
                            // After the reload, the name box is set to the new name so a following
                            // Save Color targets the renamed entry.
                            LoadColors();
                            // Update the name textbox to reflect the new name
                            _nameBox.Text = newName;
                        }
                        else
                        {
                            MessageBox.Show(this, $"Failed to rename color. A color named '{newName}' may already exist.",
                                "Rename Failed", MessageBoxType.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, $"Failed to rename color: {ex.Message}",
                            "Error", MessageBoxType.Error);
                    }
                }
            }
            else
            {
                MessageBox.Show("Please select a color to rename.", "No Selection", MessageBoxType.Warning);
            }
        }

        /// <summary>
        /// When the selection is empty nothing changes, so the picker and name box keep their last
        /// values.
        /// </summary>
        private void OnColorSelected(object sender, EventArgs e)
        {
            var selectedColor = _colorGrid.SelectedItem;
            if (selectedColor != null)
            {
                // Load color into picker and name box for easy editing
                _colorPicker.Value = selectedColor.ToEtoColor();
                _nameBox.Text = selectedColor.Name;
            }
        }

        /// <summary>
        /// Exports the rows selected in the library grid to one chosen file. Only the names are
        /// passed, and the store writes the file.
        /// </summary>
        private void ExportLibraries(object sender, EventArgs e)
        {
            var selectedLibraries = _exportLibraryGrid.SelectedItems.ToList();
            if (!selectedLibraries.Any())
            {
                MessageBox.Show("Please select at least one library to export.", "No Selection", MessageBoxType.Warning);
                return;
            }

            var saveDialog = new SaveFileDialog
            {
                Title = "Export Libraries",
                Filters = { new FileFilter("JSON Files", ".json"), new FileFilter("All Files", ".*") }
            };

            if (saveDialog.ShowDialog(this) == DialogResult.Ok)
            {
                try
                {
                    var libraryNames = selectedLibraries.Select(item => item.Name);
                    ColorStore.Instance.ExportLibraries(saveDialog.FileName, libraryNames);
                    // The reported count comes from the number of selected rows, not from anything
                    // returned by the store.
                    MessageBox.Show($"Successfully exported {selectedLibraries.Count} libraries.", "Export Successful", MessageBoxType.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to export libraries: {ex.Message}", "Export Failed", MessageBoxType.Error);
                }
            }
        }

        private void ExportAllLibraries(object sender, EventArgs e)
        {
            var saveDialog = new SaveFileDialog
            {
                Title = "Export All Libraries",
                Filters = { new FileFilter("JSON Files", ".json"), new FileFilter("All Files", ".*") }
            };

            if (saveDialog.ShowDialog(this) == DialogResult.Ok)
            {
                try
                {
                    // Passing null for the names exports every library. The count in the message
                    // is read from the store after the export.
                    ColorStore.Instance.ExportLibraries(saveDialog.FileName, null); // null = export all
                    var totalLibraries = ColorStore.Instance.ListLibraries().Count();
                    MessageBox.Show($"Successfully exported all {totalLibraries} libraries.", "Export Successful", MessageBoxType.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to export libraries: {ex.Message}", "Export Failed", MessageBoxType.Error);
                }
            }
        }

        /// <summary>
        /// Reads the file twice. GetExportFileInfo first reports name conflicts, and the import
        /// runs only if there are none or the user agrees to overwrite them.
        /// </summary>
        private void ImportLibraries(object sender, EventArgs e)
        {
            var openDialog = new OpenFileDialog
            {
                Title = "Import Libraries",
                Filters = { new FileFilter("JSON Files", ".json"), new FileFilter("All Files", ".*") }
            };

            if (openDialog.ShowDialog(this) == DialogResult.Ok)
            {
                try
                {
                    // First, get info about the file to check for conflicts
                    var fileInfo = ColorStore.Instance.GetExportFileInfo(openDialog.FileName);

                    // Stays false when the file has no conflicts, so overwriting is turned on only
                    // after an explicit Yes.
                    var overwriteExisting = false;

                    // Check for conflicts and ask user what to do
                    if (fileInfo.HasConflicts)
                    {
                        var conflictMessage = $"The following libraries already exist and will be overwritten:\n" +
                                            string.Join("\n", fileInfo.ConflictingLibraries) +
                                            "\n\nDo you want to continue?";

                        var result = MessageBox.Show(conflictMessage, "Library Conflicts",
                            MessageBoxButtons.YesNo, MessageBoxType.Question);

                        if (result != DialogResult.Yes)
                            return;

                        overwriteExisting = true;
                    }

                    // Perform the import
                    var importResult = ColorStore.Instance.ImportLibrariesDetailed(openDialog.FileName, overwriteExisting);

                    // Refresh UI
                    LoadLibraries();
                    LoadColors();

                    // Show results
                    var resultMessage = $"Import completed!\n\n" +
                                      $"Total libraries in file: {importResult.TotalLibraries}\n" +
                                      $"Successfully imported: {importResult.SuccessfulImports}\n" +
                                      $"Skipped (already exist): {importResult.SkippedLibraries.Count}\n" +
                                      $"Failed: {importResult.FailedLibraries.Count}";

                    // Each FailedLibraries entry pairs a library name with a reason and is listed
                    // on its own line after the totals.
                    if (importResult.FailedLibraries.Any())
                    {
                        resultMessage += "\n\nFailed libraries:\n" +
                                       string.Join("\n", importResult.FailedLibraries.Select(kvp => $"• {kvp.Key}: {kvp.Value}"));
                    }

                    // IsSuccess chooses between an information box and a warning box.
                    MessageBox.Show(resultMessage, "Import Results",
                        importResult.IsSuccess ? MessageBoxType.Information : MessageBoxType.Warning);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to import libraries: {ex.Message}", "Import Failed", MessageBoxType.Error);
                }
            }
        }

        /// <summary>
        /// Shows the summary from GetExportFileInfo without importing anything.
        /// </summary>
        private void PreviewImportFile(object sender, EventArgs e)
        {
            var openDialog = new OpenFileDialog
            {
                Title = "Preview Import File",
                Filters = { new FileFilter("JSON Files", ".json"), new FileFilter("All Files", ".*") }
            };

            if (openDialog.ShowDialog(this) == DialogResult.Ok)
            {
                try
                {
                    var fileInfo = ColorStore.Instance.GetExportFileInfo(openDialog.FileName);

                    // A library name in the file gets "(will overwrite existing)" when it also
                    // appears in ConflictingLibraries, the same list ImportLibraries asks about.
                    var message = $"Import File Preview\n\n" +
                                $"Export Date: {fileInfo.ExportDate:yyyy-MM-dd HH:mm:ss}\n" +
                                $"Libraries: {fileInfo.LibraryCount}\n" +
                                $"Total Colors: {fileInfo.TotalColors}\n\n" +
                                $"Libraries in file:\n" +
                                string.Join("\n", fileInfo.LibraryNames.Select(name =>
                                    $"• {name}" + (fileInfo.ConflictingLibraries.Contains(name) ? " (will overwrite existing)" : "")));

                    MessageBox.Show(message, "Import Preview", MessageBoxType.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to read import file: {ex.Message}", "Preview Failed", MessageBoxType.Error);
                }
            }
        }

        /// <summary>
        /// One row of the export grid, holding the library name, its color count and whether it is
        /// the active library. RefreshLibraryIndicators builds new rows on each refresh rather than
        /// updating existing ones.
        /// </summary>
        public class LibraryItem
        {
            public string Name { get; set; } = string.Empty;
            public int ColorCount { get; set; }
            public bool IsActive { get; set; }
        }
    }
}
