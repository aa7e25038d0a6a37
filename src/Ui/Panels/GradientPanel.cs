/*
 * Builds an Eto.Forms panel for editing a color gradient and managing named gradient libraries
 * kept in the GradientStore singleton. The constructor points the store at the default library
 * from UserSettings, builds the layout, fills the library dropdown and draws the preset grid. Each
 * button handler changes the store and then calls LoadLibraries and/or LoadGradientPresets, which
 * rebuild the dropdown items and the grid from the store's current contents. Gradients passed
 * between the editor and the store go through CloneGradient, so the editor and the store hold
 * separate ColorGradient objects. GradientThumbnailControl draws the small preview shown in each
 * grid tile.
 */
using System;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Newtonsoft.Json;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;

namespace PigMent.Ui.Panels
{
    public class GradientPanel : Scrollable
    {
        /// <summary>
        /// Created in InitializeComponents; its Gradient property is read on save and replaced when
        /// a preset is clicked.
        /// </summary>
        private GradientEditorControl _gradientEditor;
        /// <summary>
        /// Holds plain library-name strings; LoadLibraries clears and refills it, and its
        /// SelectedKey drives library switching, deletion and export.
        /// </summary>
        private DropDown _libraryDropdown;
        /// <summary>
        /// Its Content is replaced on every LoadGradientPresets call, with either a "No gradients
        /// saved" label or a new TableLayout.
        /// </summary>
        private Panel _presetsContainer;
        private TextBox _saveNameTextBox;
        /// <summary>
        /// Name of the library the panel last told the store to load; OnLibraryChanged compares
        /// against it to skip reloading the same library, and LoadLibraries reselects it.
        /// </summary>
        private string _currentLibraryForGradients;
        /// <summary>
        /// Name of the preset last clicked, or null when none; it decides which tile is highlighted
        /// and whether Remove Selected is enabled.
        /// </summary>
        private string _selectedGradientName;
        private Button _removeSelectedBtn;


        /// <summary>
        /// The order matters: _currentLibraryForGradients must be set before LoadLibraries reads
        /// it, and InitializeComponents must run before the two load calls because it creates
        /// _libraryDropdown and _presetsContainer, which they use.
        /// </summary>
        public GradientPanel()
        {
            _currentLibraryForGradients = UserSettings.Instance.DefaultGradientLib;
            // Ensure store is aligned with settings on panel load
            GradientStore.Instance.RefreshAllLibsFromFile();
            // Makes the default library the store's current one, so the GetAllGradients call in
            // LoadGradientPresets returns that library's gradients.
            GradientStore.Instance.LoadGradientLibrary(_currentLibraryForGradients);
            
            InitializeComponents();
            LoadLibraries();
            LoadGradientPresets();
        }
        
        /// <summary>
        /// The section builders also assign _libraryDropdown, _saveNameTextBox and
        /// _presetsContainer as side effects, so every field is set once this returns.
        /// </summary>
        private void InitializeComponents()
        {
            _gradientEditor = new GradientEditorControl();
            // OnGradientChanged does nothing, so edits stay in the editor until Save Gradient is
            // clicked.
            _gradientEditor.GradientChanged += OnGradientChanged;

            // Starts disabled because no preset is selected; a thumbnail click enables it, and
            // removal or a library switch disables it again.
            _removeSelectedBtn = new Button { Text = "Remove Selected", Width = 140, Enabled = false };
            _removeSelectedBtn.Click += OnRemoveSelectedGradient;

            // Only the editor item is passed expand = true, so extra vertical space goes to the
            // editor and the other sections keep their natural height.
            Content = new StackLayout
            {
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Spacing = 10,
                Padding = 10,
                Items =
                {
                    // Library management section at the top
                    new StackLayoutItem(CreateLibraryManagementSection()),

                    // Gradient editor
                    new StackLayoutItem(_gradientEditor, HorizontalAlignment.Stretch, true),
                    
                    // Save/Load section
                    new StackLayoutItem(CreateSaveLoadSection()),
                    
                    // Preset gallery
                    new StackLayoutItem(CreatePresetGallerySection()),

                    // Remove selected button at the bottom
                    new StackLayoutItem(_removeSelectedBtn),

                    // Import/Export at the bottom
                    new StackLayoutItem(CreateImportExportSection())
                }
            };
        }

        private Control CreateLibraryManagementSection()
        {
            var group = new GroupBox
            {
                Text = "Gradient Library",
                Padding = 10
            };

            _libraryDropdown = new DropDown { Width = 200 };
            // LoadLibraries detaches and reattaches this same handler, so programmatic refills
            // don't switch libraries.
            _libraryDropdown.SelectedIndexChanged += OnLibraryChanged;

            var createLibraryBtn = new Button { Text = "New Library", Width = 100 };
            var deleteLibraryBtn = new Button { Text = "Delete Library", Width = 100 };
            
            createLibraryBtn.Click += OnCreateLibrary;
            deleteLibraryBtn.Click += OnDeleteLibrary;

            var layout = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Items =
                {
                    _libraryDropdown,
                    createLibraryBtn,
                    deleteLibraryBtn
                }
            };

            group.Content = layout;
            return group;
        }
        
        private Control CreateImportExportSection()
        {
            var group = new GroupBox
            {
                Text = "Import / Export",
                Padding = 10
            };

            var importBtn = new Button { Text = "Import", Width = 80 };
            var exportBtn = new Button { Text = "Export", Width = 80 };

            importBtn.Click += OnImportLibrary;
            exportBtn.Click += OnExportLibrary;

            var layout = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Items = { importBtn, exportBtn }
            };

            group.Content = layout;
            return group;
        }
        
        private Control CreateSaveLoadSection()
        {
            var group = new GroupBox
            {
                Text = "Save Current Gradient",
                Padding = 10
            };

            _saveNameTextBox = new TextBox { PlaceholderText = "Enter gradient name..." };
            var saveBtn = new Button { Text = "Save Gradient", Width = 120 };
            var clearAllBtn = new Button { Text = "Clear All", Width = 100 };

            saveBtn.Click += OnSaveGradient;
            clearAllBtn.Click += OnClearAllGradients;

            var layout = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Items =
                {
                    _saveNameTextBox,
                    saveBtn,
                    clearAllBtn
                }
            };

            group.Content = layout;
            return group;
        }

        private Control CreatePresetGallerySection()
        {
            var group = new GroupBox
            {
                Text = "Gradient Presets",
                Padding = 10
            };
            
            _presetsContainer = new Panel();
            
            // Width -1 leaves the width to the layout while the height is fixed at 150, so a grid
            // taller than that scrolls inside the line border.
            var scrollableArea = new Scrollable
            {
                Content = _presetsContainer,
                Size = new Size(-1, 150),
                Border = BorderType.Line
            };

            group.Content = scrollableArea;
            return group;
        }

        /// <summary>
        /// Rebuilds the dropdown from the store's library list and reselects
        /// _currentLibraryForGradients without firing OnLibraryChanged.
        /// </summary>
        private void LoadLibraries()
        {
            var libraries = GradientStore.Instance.ListGradientLibraries().ToList();
            // Temporarily detach handler to prevent side effects while refreshing items
            _libraryDropdown.SelectedIndexChanged -= OnLibraryChanged;
            try
            {
                // The handler is already detached here, so clearing the items and changing the
                // selection cannot trigger a library load; the finally block reattaches it even if
                // filling throws.
                _libraryDropdown.Items.Clear();
                foreach (var lib in libraries)
                {
                    _libraryDropdown.Items.Add(lib);
                }
                // Select current library if it exists
                if (!string.IsNullOrEmpty(_currentLibraryForGradients))
                {
                    // Because the handler is detached, this selection does not call
                    // LoadGradientLibrary; callers that need the store switched either set
                    // SelectedKey after this method returns or load the library themselves.
                    _libraryDropdown.SelectedKey = _currentLibraryForGradients;
                }
            }
            finally
            {
                // Reattach handler
                _libraryDropdown.SelectedIndexChanged += OnLibraryChanged;
            }
        }

        /// <summary>
        /// Builds a fresh grid each time from the store's current library, sorted by key so the
        /// tile order is stable between refreshes; callers call it after every change to the store
        /// or to the selection.
        /// </summary>
        private void LoadGradientPresets()
        {
            var gradients = GradientStore.Instance.GetAllGradients().OrderBy(g => g.Key).ToList();
            
            if (!gradients.Any())
            {
                _presetsContainer.Content = new Label 
                { 
                    Text = "No gradients saved", 
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                return;
            }

            // Create a grid of gradient previews
            int columns = 4;
            // Rows are rounded up so a partial last row still gets a row, e.g. 9 gradients gives 9
            // / 4.0 = 2.25 and rounds up to 3 rows.
            int rows = (int)Math.Ceiling(gradients.Count / (double)columns);
            
            var table = new TableLayout();
            
            for (int row = 0; row < rows; row++)
            {
                var tableRow = new TableRow();
                
                for (int col = 0; col < columns; col++)
                {
                    // Tiles are laid out row by row: row 2, column 0 gives index 8, the ninth
                    // gradient. With 9 gradients, indexes 9 to 11 are past the end and become
                    // empty cells.
                    int index = row * columns + col;
                    
                    if (index < gradients.Count)
                    {
                        var gradient = gradients[index];
                        var gradientControl = CreateGradientPresetControl(gradient.Key, gradient.Value);
                        // scaleWidth false keeps each tile at its own width instead of stretching
                        // across the row.
                        tableRow.Cells.Add(new TableCell(gradientControl, false));
                    }
                    else
                    {
                        // Empty cell
                        tableRow.Cells.Add(new TableCell());
                    }
                }
                
                table.Rows.Add(tableRow);
            }

            _presetsContainer.Content = table;
        }

        /// <summary>
        /// Builds one 120x80 tile: a 112x40 thumbnail over a small name label, with a click handler
        /// that selects the gradient and loads it into the editor.
        /// </summary>
        private Control CreateGradientPresetControl(string name, ColorGradient gradient)
        {
            var container = new Panel
            {
                Size = new Size(120, 80),
                Padding = 4
            };
            
            // The thumbnail's background is the highlight: LightSkyBlue when this name matches
            // _selectedGradientName, otherwise Gray.
            var thumbnail = new GradientThumbnailControl(gradient)
            {
                Size = new Size(112, 40),
                BackgroundColor = (name == _selectedGradientName) ? Eto.Drawing.Colors.LightSkyBlue : Eto.Drawing.Colors.Gray,
            };
            
            // Names longer than 12 characters are cut to the first 12 plus "...", e.g.
            // "SunsetOverOcean" (15) becomes "SunsetOverOc...".
            var nameLabel = new Label
            {
                Text = name.Length > 12 ? name.Substring(0, 12) + "..." : name,
                TextAlignment = TextAlignment.Center,
                Font = new Font(SystemFont.Default, 8)
            };

            var stack = new StackLayout
            {
                Orientation = Orientation.Vertical,
                Spacing = 2,
                Items = { thumbnail, nameLabel }
            };
            
            // Handle clicks
            thumbnail.MouseDown += (s, e) =>
            {
                // The lambda captures this tile's name and gradient. The editor gets a copy, which
                // replaces whatever it was showing without a prompt, and the grid is rebuilt only
                // to move the highlight to the clicked tile.
                _selectedGradientName = name;
                _removeSelectedBtn.Enabled = true;
                // Load the gradient into the editor
                _gradientEditor.Gradient = CloneGradient(gradient);
                // Refresh presets to update selection highlight
                LoadGradientPresets();
            };
            
            container.Content = stack;
            return container;
        }

        /// <summary>
        /// Fires on user selection and also when code sets SelectedKey or SelectedIndex after
        /// LoadLibraries has reattached the handler.
        /// </summary>
        private void OnLibraryChanged(object sender, EventArgs e)
        {
            var selected = _libraryDropdown.SelectedKey;
            // A null key or reselecting the library already loaded does nothing, so the store
            // isn't reloaded needlessly.
            if (selected != null && selected != _currentLibraryForGradients)
            {
                _currentLibraryForGradients = selected;
                // A gradient selected in the other library is no longer the selection
                _selectedGradientName = null;
                // Cleared together with the name so the button never stays enabled for a gradient
                // from another library.
                _removeSelectedBtn.Enabled = false;
                // Switch the GradientStore to the selected library
                GradientStore.Instance.LoadGradientLibrary(_currentLibraryForGradients);
                LoadGradientPresets();
            }
        }

        private void OnRemoveSelectedGradient(object sender, EventArgs e)
        {
            // Guard for the case where nothing is selected; the button is normally disabled then.
            if (string.IsNullOrEmpty(_selectedGradientName))
                return;

            var result = MessageBox.Show(this, $"Delete gradient '{_selectedGradientName}'?", 
                "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.Default);
            
            if (result == DialogResult.Yes)
            {
                try
                {
                    // Deletes from the store's current library by name. On failure the selection
                    // and button state are left unchanged, so the user can try again.
                    GradientStore.Instance.DeleteGradient(_selectedGradientName);
                    _selectedGradientName = null;
                    _removeSelectedBtn.Enabled = false;
                    LoadGradientPresets();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Failed to delete gradient: {ex.Message}", "Error", MessageBoxType.Error);
                }
            }
        }

        /// <summary>
        /// Asks for a name in a modal dialog, creates the library, then selects it, which through
        /// OnLibraryChanged makes it the store's current library.
        /// </summary>
        private void OnCreateLibrary(object sender, EventArgs e)
        {
            var dialog = new Dialog<string>
            {
                Title = "Create New Gradient Library",
                Padding = 20
            };

            var nameTextBox = new TextBox { PlaceholderText = "Library name..." };
            var okButton = new Button { Text = "Create" };
            var cancelButton = new Button { Text = "Cancel" };

            okButton.Click += (s, args) =>
            {
                // Whitespace is trimmed before checks and creation, so "  Blues " creates "Blues"
                // and whitespace-only input counts as empty.
                var name = nameTextBox.Text?.Trim();
                if (string.IsNullOrEmpty(name))
                {
                    MessageBox.Show(this, "Please enter a library name.", "Invalid Input", MessageBoxType.Warning);
                    return;
                }
                
                // Validation runs inside the click handler, so invalid input shows a warning and
                // the dialog stays open for correction.
                if (GradientStore.Instance.GradientLibraryExists(name))
                {
                    MessageBox.Show(this, "A library with this name already exists.", "Library Exists", MessageBoxType.Warning);
                    return;
                }
                
                dialog.Close(name);
            };
            // Closing with null makes ShowModal return null, which the check below treats as
            // cancelled.
            cancelButton.Click += (s, args) => dialog.Close(null);

            dialog.Content = new StackLayout
            {
                Spacing = 10,
                Items =
                {
                    nameTextBox,
                    new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 10,
                        Items = { okButton, cancelButton }
                    }
                }
            };

            // The result is either a trimmed, non-empty name that didn't already exist or null
            // from Cancel.
            var result = dialog.ShowModal(this);
            if (!string.IsNullOrEmpty(result))
            {
                try
                {
                    GradientStore.Instance.CreateGradientLibrary(result);
                    LoadLibraries();
                    // Set after LoadLibraries has reattached the handler, so OnLibraryChanged runs
                    // and loads the new library and its presets.
                    _libraryDropdown.SelectedKey = result;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Failed to create library: {ex.Message}", "Error", MessageBoxType.Error);
                }
            }
        }

        /// <summary>
        /// Acts on the dropdown's selection, which can differ from _currentLibraryForGradients only
        /// if it was changed without the handler firing.
        /// </summary>
        private void OnDeleteLibrary(object sender, EventArgs e)
        {
            var selectedLibrary = _libraryDropdown.SelectedKey;
            if (selectedLibrary == null) return;

            // The library named GradientStore.DefaultLibraryName is refused here, before any
            // confirmation or store call.
            if (selectedLibrary == GradientStore.DefaultLibraryName)
            {
                MessageBox.Show(this, "The default gradient library cannot be deleted.", "Delete Not Allowed", MessageBoxType.Warning);
                return;
            }

            var result = MessageBox.Show(this, $"Delete gradient library '{selectedLibrary}'? This cannot be undone.", 
                "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.Default);
            
            if (result == DialogResult.Yes)
            {
                try
                {
                    GradientStore.Instance.DeleteGradientLibrary(selectedLibrary);
                    // At this point _currentLibraryForGradients still holds the name just deleted,
                    // so LoadLibraries tries to reselect it.
                    LoadLibraries();
                    LoadGradientPresets();
                    
                    // Select a different library
                    if (_libraryDropdown.Items.Count > 0)
                    {
                        // The handler is attached again, so this runs OnLibraryChanged, which
                        // loads the first library and refreshes presets unless its name equals
                        // _currentLibraryForGradients.
                        _libraryDropdown.SelectedIndex = 0;
                    }

                    // If the deleted library was the default, update UserSettings
                    if (UserSettings.Instance.DefaultGradientLib == selectedLibrary)
                    {
                        // If no libraries remain, SelectedKey is null and the fallback is
                        // DefaultLibraryName, which is also stored as the new settings default.
                        var fallback = _libraryDropdown.SelectedKey ?? GradientStore.DefaultLibraryName;
                        UserSettings.Instance.SetDefaultGradientLib(fallback);
                        _currentLibraryForGradients = fallback;
                    }
                    else
                    {
                        // May be null when the dropdown ended up empty.
                        _currentLibraryForGradients = _libraryDropdown.SelectedKey;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Failed to delete library: {ex.Message}", "Error", MessageBoxType.Error);
                }
            }
        }

        /// <summary>
        /// Saves a copy of the editor's gradient under the typed name into the store's current
        /// library, asking before overwriting an existing name.
        /// </summary>
        private void OnSaveGradient(object sender, EventArgs e)
        {
            var name = _saveNameTextBox.Text?.Trim();
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show(this, "Please enter a gradient name.", "Invalid Input", MessageBoxType.Warning);
                return;
            }

            // The existence check and the save both go through the store, so "exists" means in the
            // store's current library.
            if (GradientStore.Instance.HasGradient(name))
            {
                var result = MessageBox.Show(this, $"A gradient named '{name}' already exists. Overwrite it?", 
                    "Gradient Exists", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.Default);
                
                if (result != DialogResult.Yes) return;
            }

            try
            {
                // The saved object is a separate copy named after the text box, so later edits in
                // the editor don't reach the stored gradient.
                var gradient = CloneGradient(_gradientEditor.Gradient);
                gradient.Name = name;
                
                GradientStore.Instance.SaveGradient(name, gradient);
                // Cleared only on success; if SaveGradient throws, the name stays for another
                // attempt.
                _saveNameTextBox.Text = string.Empty;
                
                LoadGradientPresets();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"Failed to save gradient: {ex.Message}", "Error", MessageBoxType.Error);
            }
        }

        /// <summary>
        /// Puts a copy of the given gradient into the editor, the same step a thumbnail click
        /// performs.
        /// </summary>
        private void OnLoadGradient(ColorGradient gradient)
        {
            _gradientEditor.Gradient = CloneGradient(gradient);
        }

        /// <summary>
        /// Deletes a gradient by name after confirmation; unlike OnRemoveSelectedGradient it leaves
        /// _selectedGradientName and the Remove button unchanged.
        /// </summary>
        private void OnDeleteGradient(string name)
        {
            var result = MessageBox.Show(this, $"Delete gradient '{name}'?", 
                "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.Default);
            
            if (result == DialogResult.Yes)
            {
                try
                {
                    GradientStore.Instance.DeleteGradient(name);
                    LoadGradientPresets();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Failed to delete gradient: {ex.Message}", "Error", MessageBoxType.Error);
                }
            }
        }

        private void OnClearAllGradients(object sender, EventArgs e)
        {
            var allGradients = GradientStore.Instance.GetAllGradients();
            if (!allGradients.Any())
            {
                MessageBox.Show(this, "No gradients to clear.", "No Gradients", MessageBoxType.Information);
                return;
            }

            // The count shown comes from the same collection that is deleted below.
            var result = MessageBox.Show(this, $"Delete all {allGradients.Count} gradients in this library? This cannot be undone.", 
                "Clear All Gradients", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.Default);
            
            if (result == DialogResult.Yes)
            {
                try
                {
                    // ToList copies the entries first, so the loop doesn't enumerate a collection
                    // that the deletes may change. If a delete throws, the loop stops and
                    // gradients already deleted stay deleted.
                    foreach (var gradient in allGradients.ToList())
                    {
                        GradientStore.Instance.DeleteGradient(gradient.Key);
                    }
                    LoadGradientPresets();
                    MessageBox.Show(this, "All gradients cleared.", "Cleared", MessageBoxType.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Failed to clear gradients: {ex.Message}", "Error", MessageBoxType.Error);
                }
            }
        }
        
        /// <summary>
        /// Reads a JSON library file, creates and loads a library under its name, saves every
        /// gradient from the file into it and selects it.
        /// </summary>
        private void OnImportLibrary(object sender, EventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filters = { new FileDialogFilter("JSON Files", ".json") },
                Title = "Import Gradient Library"
            };

            if (openFileDialog.ShowDialog(this) == DialogResult.Ok)
            {
                try
                {
                    var json = File.ReadAllText(openFileDialog.FileName);
                    var libraryData = JsonConvert.DeserializeObject<GradientLibraryFileDto>(json);
                    
                    // A file that deserializes to null or has no Gradients map is rejected; the
                    // thrown exception lands in the catch below and is shown as an error.
                    if (libraryData?.Gradients == null)
                        throw new Exception("Invalid gradient library file format.");
                    
                    // The name stored in the file wins; without one the file name is used, e.g.
                    // "Warm.json" gives "Warm".
                    var libraryName = libraryData.Name ?? Path.GetFileNameWithoutExtension(openFileDialog.FileName);
                    
                    if (GradientStore.Instance.GradientLibraryExists(libraryName))
                    {
                        var result = MessageBox.Show(this, $"Library '{libraryName}' already exists. Overwrite?", 
                            "Library Exists", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.Default);
                        if (result != DialogResult.Yes) return;
                    }
                    
                    // Create the library and switch to it
                    GradientStore.Instance.CreateGradientLibrary(libraryName);
                    // Makes the new library current so the SaveGradient calls below write into it
                    // rather than into the library shown before.
                    GradientStore.Instance.LoadGradientLibrary(libraryName);
                    
                    // Import gradients
                    foreach (var gradient in libraryData.Gradients)
                    {
                        // Each gradient is stored under its key from the file, as the deserialized
                        // object.
                        GradientStore.Instance.SaveGradient(gradient.Key, gradient.Value);
                    }
                    
                    LoadLibraries();
                    // LoadLibraries has just reselected the previous library, so this selection
                    // fires OnLibraryChanged and records the imported one as current; when the
                    // names match, the handler skips and the refresh below still updates the grid.
                    _libraryDropdown.SelectedKey = libraryName;
                    LoadGradientPresets();
                    
                    MessageBox.Show(this, "Gradient library imported successfully.", 
                        "Import Complete", MessageBoxType.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Failed to import library: {ex.Message}", 
                        "Error", MessageBoxType.Error);
                }
            }
        }

        /// <summary>
        /// The file name and the Name written to the file come from the dropdown selection, while
        /// the gradients come from whatever library the store currently has loaded.
        /// </summary>
        private void OnExportLibrary(object sender, EventArgs e)
        {
            var selectedLibrary = _libraryDropdown.SelectedKey;
            if (selectedLibrary == null) 
            {
                MessageBox.Show(this, "Please select a library to export.", 
                    "No Selection", MessageBoxType.Warning);
                return;
            }

            // The suggested file name is the library name plus ".json", matching the fallback
            // naming used on import.
            var saveFileDialog = new SaveFileDialog
            {
                Filters = { new FileDialogFilter("JSON Files", ".json") },
                Title = "Export Gradient Library",
                FileName = $"{selectedLibrary}.json"
            };

            if (saveFileDialog.ShowDialog(this) == DialogResult.Ok)
            {
                try
                {
                    var gradients = GradientStore.Instance.GetAllGradients();
                    // Written as Version 1 with the library name and a copied name-to-gradient
                    // map, the same shape OnImportLibrary reads back.
                    var libraryData = new GradientLibraryFileDto
                    {
                        Version = 1,
                        Name = selectedLibrary,
                        Gradients = gradients.ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
                    };
                    
                    // Indented formatting only affects how readable the file is; import reads
                    // either form.
                    var json = JsonConvert.SerializeObject(libraryData, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(saveFileDialog.FileName, json);
                    
                    MessageBox.Show(this, "Gradient library exported successfully.", 
                        "Export Complete", MessageBoxType.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"Failed to export library: {ex.Message}", 
                        "Error", MessageBoxType.Error);
                }
            }
        }

        /// <summary>
        /// Empty, so changes in the editor do not reach the store until Save Gradient is used.
        /// </summary>
        private void OnGradientChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds a new ColorGradient with the same name and interpolation flag, then adds stops
        /// pairing each color with the parameter at the same index.
        /// </summary>
        private ColorGradient CloneGradient(ColorGradient original)
        {
            var clone = new ColorGradient
            {
                Name = original.Name,
                LinearInterpolation = original.LinearInterpolation
            };

            // Stops are copied only while both lists have an entry, so the copy has as many stops
            // as the shorter list, e.g. 5 colors and 4 params give 4 stops.
            for (int i = 0; i < original.Colors.Count && i < original.GradientParams.Count; i++)
            {
                clone.AddStop(original.Colors[i], original.GradientParams[i]);
            }

            return clone;
        }

        /// <summary>
        /// Rebuilds the dropdown and the grid from the store without loading any library, so it
        /// reflects changes made to the store from outside this panel.
        /// </summary>
        public void RefreshLibraries()
        {
            LoadLibraries();
            LoadGradientPresets();
        }
    }

    /// <summary>
    /// Control for displaying miniature gradient previews using Eto.Forms drawing.
    /// </summary>
    public class GradientThumbnailControl : Drawable
    {
        /// <summary>
        /// Kept by reference, so each paint draws the gradient as it is at that moment.
        /// </summary>
        private readonly ColorGradient _gradient;

        public GradientThumbnailControl(ColorGradient gradient)
        {
            _gradient = gradient;
        }

        /// <summary>
        /// Paints a 1-pixel gray border over the whole control, then fills an inset area with the
        /// gradient.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            
            // Bounds are in the control's own coordinates, taken from its current Size.
            var bounds = new RectangleF(0, 0, Size.Width, Size.Height);
            
            // Draw border
            using (var borderPen = new Pen(Eto.Drawing.Colors.Gray, 1))
            {
                e.Graphics.DrawRectangle(borderPen, bounds);
            }
            
            // Draw gradient inside border
            var gradientBounds = new RectangleF(2, 2, Size.Width - 4, Size.Height - 4);
            // The gradient area is inset by 2 pixels on every side so it stays inside the border,
            // e.g. a 112x40 thumbnail is filled over 108x36 starting at (2,2).
            _gradient.FillEtoMultiStopGradient(e.Graphics, gradientBounds);
        }
    }
}
