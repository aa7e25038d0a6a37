/*
 * Eto control showing a color swatch beside a button that opens a context menu of named colors;
 * choosing an entry updates the swatch, the button text and SelectedColorName and raises
 * ColorChanged. The menu is built at construction from all ColorStore colors sorted by name.
 * RefreshFromCurrentLibrary and RefreshFromLibrary rebuild it and keep the earlier choice only if
 * that name is still present. The SetSelectedColor overloads change the display without raising
 * ColorChanged, and an unknown name resets the control to gray and "Select Color...". The context
 * menu is disposed with the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using PigmentsCore.Domains.Colors;

namespace PigMent.Ui
{
    public class ColorDropDownWithIcons : Panel
    {
        private readonly Button _button;
        private readonly Panel _colorInner;
        /// <summary>
        /// The 24x24 outer panel with 2px padding frames _colorInner, which holds the visible
        /// color.
        /// </summary>
        private readonly Panel _colorPreview;
        private readonly ContextMenu _contextMenu;

        public ColorDropDownWithIcons()
        {
            Height = 32;

            _colorPreview = new Panel
            {
                Width = 24, Height = 24,
                Padding = new Padding(2)
            };

            _colorInner = new Panel
            {
                BackgroundColor = Colors.Gray
            };
            _colorPreview.Content = _colorInner;

            _button = new Button
            {
                Text = "Select Color...",
                Height = 24,
                Width = 150,
                Font = SystemFonts.Default()
            };

            _contextMenu = new ContextMenu();

            var colors = ColorStore.Instance.GetAllColors().Values.OrderBy(c => c.Name);
            CreateContextMenu(colors);

            // The menu opens anchored to the button on each click.
            _button.Click += (s, e) => { _contextMenu.Show(_button); };

            var layout = new TableLayout
            {
                Spacing = new Size(8, 0),
                Padding = new Padding(4),
                Rows =
                {
                    new TableRow(
                        new TableCell(_colorPreview, false),
                        new TableCell(_button, false)
                    )
                }
            };

            Content = layout;
            BackgroundColor = SystemColors.ControlBackground;
        }

        /// <summary>
        /// Null means nothing is selected, the state ResetToDefault restores.
        /// </summary>
        public string? SelectedColorName { get; private set; }


        public void SetSelectedColorName(string colorName)
        {
            SetSelectedColor(colorName);
        }

        public void SetSelectedColorName(string colorName, string libraryName)
        {
            SetSelectedColor(colorName, libraryName);
        }



        /// <summary>
        /// Raised only by a menu click and carries the chosen color's name; programmatic selection
        /// does not raise it.
        /// </summary>
        public event EventHandler<string>? ColorChanged;







        private void CreateContextMenu(IEnumerable<ColorData> colors)
        {
            // An empty sequence yields one disabled "No colors defined" entry instead of an empty
            // menu.
            if (!colors.Any())
            {
                _contextMenu.Items.Add(new ButtonMenuItem
                {
                    Text = "No colors defined",
                    Enabled = false
                });
                return;
            }

            foreach (var color in colors)
            {
                var menuItem = new ButtonMenuItem { Text = color.Name };

                // Copies the loop variable for the click handler to capture.
                var currentColor = color;
                menuItem.Click += (s, e) =>
                {
                    _colorInner.BackgroundColor = currentColor.ToEtoColor();
                    _button.Text = currentColor.Name;
                    SelectedColorName = currentColor.Name;
                    ColorChanged?.Invoke(this, currentColor.Name);
                };

                _contextMenu.Items.Add(menuItem);
            }
        }

        public void SetSelectedColor(string colorName)
        {
            // Looks the name up among all colors and resets the control if it is missing.
            if (ColorStore.Instance.GetAllColors().TryGetValue(colorName, out var color))
            {
                SelectedColorName = colorName;
                _button.Text = colorName;
                _colorInner.BackgroundColor = color.ToEtoColor();
            }
            else
            {
                ResetToDefault();
            }
        }

        public void SetSelectedColor(string colorName, string libraryName)
        {
            // Looks only in the named library, so a name that exists elsewhere still resets the
            // control.
            if (ColorStore.Instance.TryGetColorFromLibrary(libraryName, colorName, out var color))
            {
                SelectedColorName = colorName;
                _button.Text = colorName;
                _colorInner.BackgroundColor = color.ToEtoColor();
            }
            else
            {
                // If not found in the specific library, reset to default
                ResetToDefault();
            }
        }

        public void RefreshFromCurrentLibrary()
        {
            var currentSelection = SelectedColorName;

            // Existing entries are cleared before the rebuild so no duplicates build up.
            _contextMenu.Items.Clear();

            var colors = ColorStore.Instance.GetAllColors().Values.OrderBy(c => c.Name);
            CreateContextMenu(colors);

            // Restore previous selection if it still exists in the current library
            if (!string.IsNullOrEmpty(currentSelection))
                SetSelectedColor(currentSelection);
            else
                ResetToDefault();
        }

        public void RefreshFromLibrary(string libraryName)
        {
            // A null or empty library name falls back to listing all colors.
            if (string.IsNullOrEmpty(libraryName))
            {
                RefreshFromCurrentLibrary();
                return;
            }

            // Store current selection
            var currentSelection = SelectedColorName;

            // Clear existing menu items
            _contextMenu.Items.Clear();

            // Get colors from specific library
            if (ColorStore.Instance.GetAllLibraries().TryGetValue(libraryName,
                    out Dictionary<string, ColorData> libraryColors))
            {
                var colors = libraryColors.Values.OrderBy(c => c.Name);
                CreateContextMenu(colors);

                // Restore previous selection if it still exists in this library
                if (!string.IsNullOrEmpty(currentSelection) && libraryColors.ContainsKey(currentSelection))
                    SetSelectedColor(currentSelection, libraryName);
                else
                    ResetToDefault();
            }
            else
            {
                // An unknown library gives the placeholder entry and a reset display.
                CreateContextMenu(Enumerable.Empty<ColorData>());
                ResetToDefault();
            }
        }

        private void ResetToDefault()
        {
            SelectedColorName = null;
            _button.Text = "Select Color...";
            _colorInner.BackgroundColor = Eto.Drawing.Colors.Gray;
        }

        /// <summary>
        /// Dispose(true) also calls this, so owners may release the menu earlier.
        /// </summary>
        public void DisposeMenu()
        {
            _contextMenu?.Dispose();
        }


        // Clean up context menu when disposing
        protected override void Dispose(bool disposing)
        {
            // On a finalizer call (disposing false) the menu is not touched; only the base class
            // cleans up.
            if (disposing) DisposeMenu();
            base.Dispose(disposing);
        }
    }
}
