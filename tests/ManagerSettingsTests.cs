using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;
using Xunit;

namespace PigMent.Tests
{
    /// <summary>The Manager's Settings tab, driven through its controls.</summary>
    public class ManagerSettingsTests
    {
        private readonly string _folder = Ui.FreshConfig();

        /// <summary>The tab's drop downs: group, panel, swatch and gradient library.</summary>
        private static ComboBox[] Libraries(Control tab) => Ui.All<ComboBox>(tab).ToArray();

        /// <summary>
        /// In order: swatch transparency, panel transparency, shortcuts enabled.
        /// </summary>
        private static CheckBox[] Checks(Control tab) => Ui.All<CheckBox>(tab).ToArray();

        [Fact]
        public void SettingsTab_ChoicesPersist()
        {
            // A library must exist before it can be chosen.
            foreach (var library in new[] { "Groups", "Panels", "Swatches" }) Ui.Color(library, "Red", 255, 0, 0);
            GradientStore.Instance.CreateGradientLibrary("Fades");
            var tab = Ui.Win(new ImportExportPanel());

            var combos = Libraries(tab);
            Pick.Item(combos[0], "Groups");
            Pick.Item(combos[1], "Panels");
            Pick.Item(combos[2], "Swatches");
            Pick.Item(combos[3], "Fades");
            // FreshConfig sets false, false, true, so flipping gives true, true, false.
            foreach (var check in Checks(tab)) check.Checked = !check.Checked;

            // A second panel reads the saved choices back.
            var again = Ui.Win(new ImportExportPanel());
            Assert.Equal(new[] { "Groups", "Panels", "Swatches", "Fades" }, Libraries(again).Select(c => c.Text));
            Assert.Equal(new[] { "Zero Transparency For Swatches:True", "Zero Transparency For Panels:True", "Shortcuts Enabled:False" },
                Checks(again).Select(c => $"{c.Text}:{c.Checked}"));
            // The choices are also written to Settings.json.
            var file = JObject.Parse(File.ReadAllText(Path.Combine(_folder, "PigMent", "Settings.json")));
            Assert.Equal(("Groups", "Panels", "Swatches", "Fades"), ((string)file["DefaultGroupLib"], (string)file["DefaultPanelLib"], (string)file["DefaultSwatchesLib"], (string)file["DefaultGradientLib"]));
            Assert.Equal((true, true, false), ((bool)file["ZeroTransparencyForSwatches"], (bool)file["ZeroTransparencyForPanels"], (bool)file["ShortcutsEnabled"]));
        }

        [Fact]
        public void ALibraryDeletedSinceTheTabOpened_IsRefused_AndTheChoiceGoesBack()
        {
            Ui.Color("Groups", "Red", 255, 0, 0);
            Ui.Color("Gone", "Red", 255, 0, 0);
            UserSettings.Instance.SetDefaultGroupLib("Groups");
            var tab = Ui.Win(new ImportExportPanel());
            // The library is deleted after the tab has listed it.
            ColorStore.Instance.DeleteLibrary("Gone");

            // Picking it is refused with one box, and the previous choice is restored.
            var boxes = Ui.Run(() => Pick.Item(Libraries(tab)[0], "Gone"));

            Assert.Equal(new[] { "Library 'Gone' does not exist." }, boxes);
            Assert.Equal("Groups", Libraries(tab)[0].Text);
            Assert.Equal("Groups", UserSettings.Instance.DefaultGroupLib);
        }

        [Fact]
        public void OpeningTheSettingsTab_ListsNewLibraries_AndFallsBackFromDeletedOnes()
        {
            Ui.Color("Old", "Red", 255, 0, 0);
            UserSettings.Instance.SetDefaultPanelLib("Old");
            string[] listed = null, chosen = null;

            // The libraries change while the dialog is open, before the tab is shown, so showing
            // the tab must rebuild its lists.
            Ui.Run(() => new PigmentManagerDialog().ShowModal(), form =>
            {
                ColorStore.Instance.DeleteLibrary("Old");
                Ui.Color("New", "Blue", 0, 0, 255);
                var tabs = Ui.All<TabControl>(form).First();
                // Index 4 is taken as the Settings tab.
                tabs.SelectedIndex = 4;
                var combos = Libraries(tabs.TabPages[4]);
                listed = combos[1].Items.Cast<object>().Select(o => o.ToString()).ToArray();
                chosen = combos.Select(c => c.Text).ToArray();
                form.Close();
            });

            Assert.Equal(new[] { "DefaultColorLib", "New" }, listed.OrderBy(l => l));
            Assert.Equal(new[] { "DefaultColorLib", "DefaultColorLib", "DefaultColorLib", "DefaultGradientLib" }, chosen);
            // The fallback from the deleted library is also saved as the setting.
            Assert.Equal("DefaultColorLib", UserSettings.Instance.DefaultPanelLib);
        }
    }
}
