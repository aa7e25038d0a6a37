/*
 * Modal Eto dialog that hosts the PigMent editors as five tabs: Colors, Gradient, Rules, Shortcuts
 * and Settings. Its size comes from the primary screen's working area. When the Rules or Shortcuts
 * tab is chosen, the matching store and the color and gradient libraries are reloaded from file
 * before that panel refreshes its library lists, so changes made on other tabs or on disk show up.
 * Choosing Settings refreshes that panel, and Close ends the dialog with result true.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Rules;
using PigmentsCore.Domains.Shortcut;
using PigMent.Ui.Panels;

namespace PigMent
{
    public class PigmentManagerDialog : Dialog<bool>
    {
        private static readonly object Lock = new object();
        private static PigmentManagerDialog? _instance;

        private readonly ColorsPanel _colorsPanel;
        private readonly RulePanel _rulePanel;
        private readonly ShortcutPanel _shortcutPanel;
        private readonly ImportExportPanel _importExportPanel;
        private readonly GradientPanel _gradientPanel;


        public PigmentManagerDialog()
        {
            Title = "PigMent - Manager";

            SetDialogSize();

            Resizable = true;
            // Topmost keeps the dialog above the Grasshopper window while it is open.
            DisplayMode = DialogDisplayMode.Navigation;
            Topmost = true;


            _colorsPanel = new ColorsPanel();
            _gradientPanel = new GradientPanel();
            _rulePanel = new RulePanel();
            _shortcutPanel = new ShortcutPanel();
            _importExportPanel = new ImportExportPanel();

            InitializeComponents();
        }

        private void SetDialogSize()
        {
            var screenSize = Screen.PrimaryScreen.WorkingArea.Size;
            // Height is 80% of the working area, at least 700 and at most the full height. A 1080
            // area gives 864, 800 gives 700, and 600 gives 600.
            var height = Math.Min(Math.Max(screenSize.Height * 0.8f,700), screenSize.Height);

            ClientSize = new Size(700, (int)height);
            // Keeps the user from shrinking the dialog below 600 by 700 while resizing.
            MinimumSize = new Size(600, 700);
        }

        private void InitializeComponents()
        {
            var tabControl = new TabControl
            {
                Pages =
                {
                    CreateTab("Colors", _colorsPanel),
                    CreateTab("Gradient", _gradientPanel),
                    CreateTab("Rules", _rulePanel),
                    CreateTab("Shortcuts", _shortcutPanel),
                    CreateTab("Settings", _importExportPanel)
                }
            };

            tabControl.SelectedIndexChanged += (s, e) =>
            {
                var selectedIndex = tabControl.SelectedIndex;

                // These indices follow the order of Pages above, so reordering or inserting tabs
                // means changing these numbers.
                if (selectedIndex == 2) // Rules tab
                {
                    // The stores are reloaded first because RefreshLibraries on the panel reads
                    // the store contents.
                    RuleStore.Instance.RefreshFromFile();
                    ColorStore.Instance.RefreshAllLibsFromFile();
                    GradientStore.Instance.RefreshAllLibsFromFile();
                    _rulePanel.RefreshLibraries();
                }
                else if (selectedIndex == 3) // Shortcuts tab
                {
                    ShortcutStore.Instance.RefreshFromFile();
                    ColorStore.Instance.RefreshAllLibsFromFile();
                    GradientStore.Instance.RefreshAllLibsFromFile();
                    _shortcutPanel.RefreshLibraries();
                }
                else if(selectedIndex == 4) // Settings tab
                {
                    _importExportPanel.RefreshLibraries();
                    _importExportPanel.RefreshPanel();
                }
            };

            var closeButton = new Button { Text = "Close" };
            // Passing true sets the dialog result that ShowModal returns.
            closeButton.Click += (s, e) => Close(true);

            Content = new StackLayout
            {
                Padding = 10,
                Spacing = 10,
                Items = {
                    new StackLayoutItem(tabControl, HorizontalAlignment.Stretch, true),
                    new StackLayoutItem(closeButton, HorizontalAlignment.Right)
                }
            };
        }



        private TabPage CreateTab(string text, Control content)
        {
            return new TabPage
            {
                Text = text,
                Content = content
            };
        }


    }
}
