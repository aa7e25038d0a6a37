/*
 * Settings panel for choosing the default library used for groups, panels, swatches and gradients,
 * plus three on/off preferences and a button that opens the configuration folder. Construction
 * reloads the color and gradient stores from file, fills each combo box with library names and
 * selects the saved default. Each combo or check box writes straight to UserSettings when changed.
 * If a combo's setter throws, the panel shows the error and reselects the stored value.
 * RefreshLibraries and RefreshPanel reload the stores and rebind the combos after the library
 * files change.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;


public class ImportExportPanel : StackLayout
{
    /// <summary>
    /// The first three combos list color libraries from ColorStore, and comboGradientLib lists
    /// gradient libraries from GradientStore.
    /// </summary>
    ComboBox comboGroupLib;
    ComboBox comboPanelLib;
    ComboBox comboSwatchLib;
    ComboBox comboGradientLib;

    public ImportExportPanel()
    {
        Padding = new Padding(10);
        Spacing = 6;
        HorizontalContentAlignment = HorizontalAlignment.Stretch;

        // Both stores are reloaded before the combos are built, so their lists reflect the library
        // files on disk.
        ColorStore.Instance.RefreshAllLibsFromFile();
        GradientStore.Instance.RefreshAllLibsFromFile();
        var libs = ColorStore.Instance.GetAllLibraries().Keys;

        // SelectedValue is set here, before the handler is attached, so the saved default is shown
        // without being written back to UserSettings.
        comboGroupLib = new ComboBox { DataStore = libs, SelectedValue = UserSettings.Instance.DefaultGroupLib };
        comboGroupLib.SelectedIndexChanged += (s, e) =>
        {
            try
            {
                UserSettings.Instance.SetDefaultGroupLib(comboGroupLib.SelectedValue?.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, MessageBoxType.Error);
                // Reselecting the stored value returns the combo to the last accepted library, so
                // the display matches UserSettings.
                comboGroupLib.SelectedValue = UserSettings.Instance.DefaultGroupLib;
            }
        };

        comboPanelLib = new ComboBox { DataStore = libs, SelectedValue = UserSettings.Instance.DefaultPanelLib };
        comboPanelLib.SelectedIndexChanged += (s, e) =>
        {
            try
            {
                UserSettings.Instance.SetDefaultPanelLib(comboPanelLib.SelectedValue?.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, MessageBoxType.Error);
                comboPanelLib.SelectedValue = UserSettings.Instance.DefaultPanelLib;
            }
        };

        comboSwatchLib = new ComboBox { DataStore = libs, SelectedValue = UserSettings.Instance.DefaultSwatchesLib };
        comboSwatchLib.SelectedIndexChanged += (s, e) =>
        {
            try
            {
                UserSettings.Instance.SetDefaultSwatchLib(comboSwatchLib.SelectedValue?.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, MessageBoxType.Error);
                comboSwatchLib.SelectedValue = UserSettings.Instance.DefaultSwatchesLib;
            }
        };

        // Gradient libraries come from a separate store, so this combo has its own list, and
        // RefreshLibraries does not touch it.
        var gradientLibs = GradientStore.Instance.GetAllLibraries().Keys;
        comboGradientLib = new ComboBox { DataStore = gradientLibs, SelectedValue = UserSettings.Instance.DefaultGradientLib };
        comboGradientLib.SelectedIndexChanged += (s, e) =>
        {
            try
            {
                UserSettings.Instance.SetDefaultGradientLib(comboGradientLib.SelectedValue?.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, MessageBoxType.Error);
                comboGradientLib.SelectedValue = UserSettings.Instance.DefaultGradientLib;
            }
        };

        var chkZeroSwatches = new CheckBox
        {
            Text = "Zero Transparency For Swatches",
            Checked = UserSettings.Instance.ZeroTransparencyForSwatches
        };
        chkZeroSwatches.CheckedChanged += (s, e) =>
        {
            // Checked is a nullable bool, and an indeterminate state is saved as false.
            UserSettings.Instance.SetZeroTransparencyForSwatches(chkZeroSwatches.Checked ?? false);
        };

        var chkZeroPanels = new CheckBox
        {
            Text = "Zero Transparency For Panels",
            Checked = UserSettings.Instance.ZeroTransparencyForPanels
        };
        chkZeroPanels.CheckedChanged += (s, e) =>
        {
            UserSettings.Instance.SetZeroTransparencyForPanels(chkZeroPanels.Checked ?? false);
        };

        var chkShortcutsEnabled = new CheckBox
        {
            Text = "Shortcuts Enabled",
            Checked = UserSettings.Instance.ShortcutsEnabled
        };
        chkShortcutsEnabled.CheckedChanged += (s, e) =>
        {
            UserSettings.Instance.SetShortcutsEnabled(chkShortcutsEnabled.Checked ?? false);
        };

        Items.Add(new TableLayout
        {
            Spacing = new Size(10, 6),
            Rows =
            {
                new TableRow(new Label { Text = "Default Group Library:", TextAlignment = TextAlignment.Left }, new TableCell(comboGroupLib, true)),
                new TableRow(new Label { Text = "Default Panel Library:", TextAlignment = TextAlignment.Left }, new TableCell(comboPanelLib, true)),
                new TableRow(new Label { Text = "Default Swatch Library:", TextAlignment = TextAlignment.Left }, new TableCell(comboSwatchLib, true)),
                new TableRow(new Label { Text = "Default Gradient Library:", TextAlignment = TextAlignment.Left }, new TableCell(comboGradientLib, true))
            }
        });

        Items.Add(new StackLayoutItem(null, false));

        Items.Add(new StackLayoutItem(chkZeroSwatches));
        Items.Add(new StackLayoutItem(chkZeroPanels));
        Items.Add(new StackLayoutItem(chkShortcutsEnabled));

        // Opens the folder returned by PigmentPaths in the platform file browser.
        var configButton = new Button { Text = "Show Config Folder" };
        configButton.Click += ShowConfigFolder;
        Items.Add(new StackLayoutItem(configButton));
    }

    private void ShowConfigFolder(object sender, EventArgs e)
    {
        // Get the application data path
        string configFolder = PigmentPaths.GetOrCreateApplicationDataPath();

        // If the folder is absent after the path call, a warning is shown and no file browser is
        // started.
        if (!System.IO.Directory.Exists(configFolder))
        {
            MessageBox.Show(
                this,
                $"Config folder not found at:\n{configFolder}",
                "Folder Not Found",
                MessageBoxType.Warning
            );
            return;
        }

        // On macOS the folder is passed to open, and elsewhere to explorer.exe. The path is quoted
        // so spaces stay in one argument, and any launch failure is reported in a message box
        // instead of propagating.
        try
        {
            // Open folder in the system file browser
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX) ? "open" : "explorer.exe",
                UseShellExecute = true,
                Arguments = $"\"{configFolder}\""
            });
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                this,
                $"Failed to show config folder: {ex.Message}",
                "Error",
                MessageBoxType.Error
            );
        }
    }

    /// <summary>
    /// Reloads only the color libraries and rebinds the group, panel and swatch combos, while the
    /// gradient combo keeps its current list.
    /// </summary>
    public void RefreshLibraries()
    {
        ColorStore.Instance.RefreshAllLibsFromFile();

        var libs = ColorStore.Instance.GetAllLibraries().Keys;
        var defaultLib = UserSettings.Instance.DefaultColorLib;

        foreach (var combo in new[] { comboGroupLib, comboPanelLib, comboSwatchLib })
        {
            combo.DataStore = libs;
            // Picks the saved preference that belongs to the combo being updated.
            string pref = combo == comboGroupLib ? UserSettings.Instance.DefaultGroupLib :
                          combo == comboPanelLib ? UserSettings.Instance.DefaultPanelLib :
                          UserSettings.Instance.DefaultSwatchesLib;
            // A saved library missing from the reloaded list falls back to DefaultColorLib. For
            // example, if DefaultPanelLib names a deleted library, the panel combo shows the
            // default color library instead.
            combo.SelectedValue = libs.Contains(pref) ? pref : defaultLib;
        }
    }

    /// <summary>
    /// Reloads both stores and rebinds all four combos, selecting each stored default as it stands.
    /// </summary>
    public void RefreshPanel()
    {
        // Refresh the data stores
        ColorStore.Instance.RefreshAllLibsFromFile();
        GradientStore.Instance.RefreshAllLibsFromFile();

        // Update the ComboBox DataStores
        comboGroupLib.DataStore = ColorStore.Instance.GetAllLibraries().Keys;
        comboGroupLib.SelectedValue = UserSettings.Instance.DefaultGroupLib;

        comboPanelLib.DataStore = ColorStore.Instance.GetAllLibraries().Keys;
        comboPanelLib.SelectedValue = UserSettings.Instance.DefaultPanelLib;

        comboSwatchLib.DataStore = ColorStore.Instance.GetAllLibraries().Keys;
        comboSwatchLib.SelectedValue = UserSettings.Instance.DefaultSwatchesLib;

        comboGradientLib.DataStore = GradientStore.Instance.GetAllLibraries().Keys;
        comboGradientLib.SelectedValue = UserSettings.Instance.DefaultGradientLib;
    }
}
