using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using GrasshopperEditor;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Rules;
using PigmentsCore.Domains.Shortcut;
using Xunit;

namespace PigMent.Tests
{
    /// <summary>
    /// What starts in the editor: PigMent loaded into the stand-in Grasshopper, driven through its menu,
    /// canvas and document.
    /// </summary>
    public class EditorTests : IDisposable
    {
        private readonly EditorForm _editor;

        public EditorTests()
        {
            // Runs before Create, because Create loads the plug-in and runs its start-up code,
            // which should see the fresh configuration.
            Ui.FreshConfig();
            _editor = EditorForm.Create();
            _editor.Show();
            // Lets the shown form and canvas handle their pending messages before any click or key
            // is simulated.
            Application.DoEvents();
        }

        public void Dispose() => _editor.Dispose();

        /// <summary>
        /// First throws when no group has the nickname.
        /// </summary>
        private GH_Group Group(string nickName) => _editor.Document.Objects.OfType<GH_Group>().First(g => g.NickName == nickName);

        private T Object<T>() where T : IGH_DocumentObject => _editor.Document.Objects.OfType<T>().First();

        private ToolStripMenuItem PigMentMenu(string text) => Ui.Item(Ui.Item(_editor.MainMenuStrip.Items, "PigMent").DropDownItems, text);

        /// <summary>Presses and releases a mouse button on the canvas, as a person does.</summary>
        private void Click(PointF at, MouseButtons button)
        {
            // Bounds are passed straight in as canvas points, truncated to whole pixels.
            var args = new MouseEventArgs(button, 1, (int)at.X, (int)at.Y, 0);
            // OnMouseDown and OnMouseUp are protected on Control, so they are called by
            // reflection, down before up, as in a real click.
            foreach (var name in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_editor.Canvas, new object[] { args });
            Application.DoEvents();
        }

        /// <summary>Right-clicks an object and returns the items of PigMent's submenu.</summary>
        private ToolStripItemCollection RightClick(IGH_DocumentObject obj, string submenu)
        {
            var bounds = obj.Attributes.Bounds;
            // A group's bounds reach 24 above and 10 around its members. A point 3 inside its
            // top-left corner therefore hits the group rather than a member, while other objects
            // are hit at their centre.
            Click(obj is GH_Group ? new PointF(bounds.X + 3, bounds.Y + 3) : new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2), MouseButtons.Right);
            var menu = Ui.ShownMenu();
            Assert.NotNull(menu);
            // The menu is closed before returning; its items stay reachable, and the tests click
            // them later.
            menu.Close();
            return Ui.Item(menu.Items, submenu).DropDownItems;
        }

        private void PressKey(Keys key)
        {
            // Only the key-up event is raised, so the shortcut handling must react on key release.
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(_editor.Canvas, new object[] { new KeyEventArgs(key) });
        }

        [Fact]
        public void Load_RegistersTheQuickColorPicker_AndRunsPigMentsStartUp()
        {
            // The PigMent main-menu entry exists only if the plug-in's start-up code ran during
            // loading.
            Assert.Contains(_editor.Plugin.ComponentTypes, t => t.Name == "QuickColorPickerComponent");
            Assert.Contains(_editor.MainMenuStrip.Items.Cast<ToolStripItem>(), i => i.Text == "PigMent");
        }

        [Fact]
        public void PigMentMenu_StandsBeforeHelp_AndOpensTheManager()
        {
            var texts = _editor.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToList();
            // PigMent must sit directly before Help.
            Assert.Equal(texts.IndexOf("Help") - 1, texts.IndexOf("PigMent"));

            // Ui.Run yields what was shown while the click ran; the only window expected is the
            // Manager's.
            var titles = Ui.Run(() => PigMentMenu("Color Manager...").PerformClick());
            Assert.Equal(new[] { "PigMent - Manager" }, titles);
        }

        [Fact]
        public void ContextMenuToggle_TurnsTheRightClickMenusOffAndOn()
        {
            // The item text is matched as it stands, lower-case "Pigment" included.
            var toggle = PigMentMenu("Disable Pigment Context Menu");
            var group = Group("IN Inputs");
            try
            {
                toggle.PerformClick();
                Click(new PointF(group.Attributes.Bounds.X + 3, group.Attributes.Bounds.Y + 3), MouseButtons.Right);
                Assert.Null(Ui.ShownMenu());
            }
            finally
            {
                // Runs even when an assertion fails, so the menus are switched back on before the
                // last check.
                toggle.PerformClick();
            }
            Assert.NotNull(RightClick(group, "PigMent Colors"));
        }

        [Fact]
        public void ApplyAutoColors_ColoursOnlyTheGroupsOfEnabledRules()
        {
            var red = Ui.Color("DefaultColorLib", "Red", 255, 0, 0);
            Ui.Color("DefaultColorLib", "Blue", 0, 0, 255);
            RuleStore.Instance.AddOrUpdate("IN", "Red", "DefaultColorLib", true);
            RuleStore.Instance.AddOrUpdate("OUT", "Blue", "DefaultColorLib", false);
            // OUT's rule is disabled, so its group must keep this colour.
            var outBefore = Group("OUT Results").Colour;

            // Yes answers the confirmation, and OK dismisses the closing message whose text is
            // checked below.
            var boxes = Ui.Run(() => PigMentMenu("Apply Auto Colors to All Groups").PerformClick(), Ui.Reply(DialogResult.Yes), Ui.Reply(DialogResult.OK));

            Assert.Equal("Auto colors applied to all groups.", boxes.Last());
            Assert.Equal(red.ToDrawingColor(), Group("IN Inputs").Colour);
            Assert.Equal(outBefore, Group("OUT Results").Colour);
        }

        [Fact]
        public void ActiveColors_ColourTheSelectedGroups_OrSayNoneIsSelected()
        {
            Ui.Color("DefaultColorLib", "Teal", 0, 128, 128);
            var pigment = Ui.Item(_editor.MainMenuStrip.Items, "PigMent");
            // Opens and closes the PigMent menu once, as a user would, before reading its Active
            // Colors submenu.
            pigment.ShowDropDown();
            pigment.HideDropDown();
            var activeColors = Ui.Item(pigment.DropDownItems, "Active Colors");

            // No group is selected yet, so only the message appears and is dismissed with OK.
            var boxes = Ui.Run(() => Ui.Item(activeColors.DropDownItems, "Teal").PerformClick(), Ui.Reply(DialogResult.OK));
            Assert.Equal(new[] { "Please select one or more groups first." }, boxes);

            var group = Group("OUT Results");
            // With the group selected, the same item colours it without any message, at full
            // alpha.
            group.Attributes.Selected = true;
            Ui.Item(activeColors.DropDownItems, "Teal").PerformClick();
            Assert.Equal(Color.FromArgb(255, 0, 128, 128), group.Colour);
        }

        [Fact]
        public void GroupMenu_ListsTheGroupLibrary_AndAppliesColours()
        {
            Ui.Color("Groups", "Olive", 128, 128, 0);
            Ui.Color("DefaultColorLib", "Red", 255, 0, 0);
            UserSettings.Instance.SetDefaultGroupLib("Groups");
            RuleStore.Instance.AddOrUpdate("IN", "Red", "DefaultColorLib", true);
            var group = Group("IN Inputs");

            var items = RightClick(group, "PigMent Colors");
            // Only Olive from the group library is listed, not Red from DefaultColorLib. OfType
            // skips separators.
            Assert.Equal(new[] { "Olive", "Apply Auto Color", "Apply Random Color", "Apply Hex Color…" },
                items.OfType<ToolStripMenuItem>().Select(i => i.Text));

            Ui.Item(items, "Olive").PerformClick();
            Assert.Equal(Color.FromArgb(128, 128, 0), group.Colour);
            Ui.Item(items, "Apply Auto Color").PerformClick();
            // Apply Auto Color uses the IN rule, matched by the group's nickname "IN Inputs".
            Assert.Equal(Color.FromArgb(255, 0, 0), group.Colour);
        }

        [Fact]
        public void HexColor_TakesSixOrEightDigits_AndRefusesOthers()
        {
            var group = Group("IN Inputs");
            var items = RightClick(group, "PigMent Colors");
            // Six digits give full alpha; with eight, the first pair is alpha, so "#80112233"
            // gives alpha 0x80.
            Ui.Run(() => Ui.Item(items, "Apply Hex Color…").PerformClick(), Ui.Fill("OK", "A0B0C0"));
            Assert.Equal(Color.FromArgb(255, 0xA0, 0xB0, 0xC0), group.Colour);
            Ui.Run(() => Ui.Item(items, "Apply Hex Color…").PerformClick(), Ui.Fill("OK", "#80112233"));
            Assert.Equal(Color.FromArgb(0x80, 0x11, 0x22, 0x33), group.Colour);

            // Five digits and non-hex letters are both refused with a message, leaving the last
            // valid colour on the group.
            foreach (var bad in new[] { "#12345", "#GGHHII" })
            {
                var boxes = Ui.Run(() => Ui.Item(items, "Apply Hex Color…").PerformClick(), Ui.Fill("OK", bad), Ui.Reply(DialogResult.OK));
                Assert.Equal("Invalid hex string.", boxes.Last());
                Assert.Equal(Color.FromArgb(0x80, 0x11, 0x22, 0x33), group.Colour);
            }
        }

        [Fact]
        public void PanelAndSwatchMenus_UseTheirLibraries_AndZeroTransparency()
        {
            Ui.Color("Panels", "Glass", 10, 20, 30, 100);
            Ui.Color("Swatches", "Mist", 40, 50, 60, 100);
            UserSettings.Instance.SetDefaultPanelLib("Panels");
            UserSettings.Instance.SetDefaultSwatchLib("Swatches");
            UserSettings.Instance.SetZeroTransparencyForSwatches(true);
            var panel = Object<GH_Panel>();
            var swatch = Object<GH_ColourSwatch>();

            Ui.Item(RightClick(panel, "PigMent Colors"), "Glass").PerformClick();
            Ui.Item(RightClick(swatch, "PigMent Colors"), "Mist").PerformClick();

            // The panel keeps alpha 100, while the swatch, with zero transparency switched on,
            // gets 255.
            Assert.Equal(Color.FromArgb(100, 10, 20, 30), panel.Properties.Colour);
            Assert.Equal(Color.FromArgb(255, 40, 50, 60), swatch.SwatchColour);
        }

        [Fact]
        public void GradientMenu_SetsTheControlsGradient()
        {
            var gradient = new ColorGradient { Name = "Fire", LinearInterpolation = true };
            gradient.AddStop(new ColorData { Name = "a", R = 255 }, 0);
            gradient.AddStop(new ColorData { Name = "b", R = 255, G = 255 }, 0.5);
            gradient.AddStop(new ColorData { Name = "c", B = 255 }, 1);
            // The library is loaded first, so SaveGradient stores Fire in DefaultGradientLib,
            // where the menu finds it.
            GradientStore.Instance.LoadGradientLibrary("DefaultGradientLib");
            GradientStore.Instance.SaveGradient("Fire", gradient);
            var control = Object<GH_GradientControl>();

            Ui.Item(RightClick(control, "PigMent Gradients"), "Fire").PerformClick();

            Assert.Equal(3, control.Gradient.GripCount);
            // The stop at 0.5 is yellow and the one at 1 is blue; three stops give three grips.
            Assert.Equal(Color.FromArgb(255, 255, 0), control.Gradient.ColourAt(0.5));
            Assert.Equal(Color.FromArgb(0, 0, 255), control.Gradient.ColourAt(1));
        }

        [Fact]
        public void AltF7_GroupsTheSelectedObjectsInTheAssignedColour_UnlessShortcutsAreOff()
        {
            var navy = Ui.Color("DefaultColorLib", "Navy", 0, 0, 128);
            ShortcutStore.Instance.Set("F7", navy, "DefaultColorLib");
            var panel = Object<GH_Panel>();
            // A left click 5 inside the panel's corner selects it for the shortcut.
            Click(new PointF(panel.Attributes.Bounds.X + 5, panel.Attributes.Bounds.Y + 5), MouseButtons.Left);
            var groups = _editor.Document.Objects.OfType<GH_Group>().Count();

            UserSettings.Instance.SetShortcutsEnabled(false);
            // With shortcuts off, Alt+F7 adds no group.
            PressKey(Keys.F7 | Keys.Alt);
            Assert.Equal(groups, _editor.Document.Objects.OfType<GH_Group>().Count());

            UserSettings.Instance.SetShortcutsEnabled(true);
            PressKey(Keys.F7 | Keys.Alt);
            // The new group has an empty nickname, is coloured navy, and holds the selected panel
            // only.
            var added = _editor.Document.Objects.OfType<GH_Group>().Single(g => g.NickName == "");
            Assert.Equal(navy.ToDrawingColor(), added.Colour);
            Assert.Equal(new[] { panel.InstanceGuid }, added.ObjectIDs);
        }

        [Fact]
        public void AddedGroup_MatchingARule_IsColouredAtOnce()
        {
            var green = Ui.Color("DefaultColorLib", "Green", 0, 160, 0);
            RuleStore.Instance.AddOrUpdate("OUT", "Green", "DefaultColorLib", true);
            var group = new GH_Group { NickName = "OUT More" };
            var other = new GH_Group { NickName = "Misc" };

            // Adding a group colours it at once when its nickname matches an enabled rule: "OUT
            // More" matches OUT and "Misc" matches none.
            _editor.Document.AddObject(group, false);
            _editor.Document.AddObject(other, false);

            Assert.Equal(green.ToDrawingColor(), group.Colour);
            Assert.NotEqual(green.ToDrawingColor(), other.Colour);
        }

        [Fact]
        public void QuickColorPicker_PickColorListsTheActiveColours_AndSetsTheOutputs()
        {
            Ui.Color("DefaultColorLib", "Plum", 142, 69, 133);
            // The Quick Color Picker is the only component in the sample document.
            var picker = Object<GH_Component>();
            var bounds = picker.Attributes.Bounds;
            // A 4×4 square 8 in from the left and 17 up from the bottom must be LightGray. That
            // colour is not the Gainsboro fill of the stub's default box, so the plug-in draws its
            // own button there.
            var button = Rectangle.Round(new RectangleF(bounds.X + 8, bounds.Bottom - 17, 4, 4));
            Assert.Equal(Color.LightGray.ToArgb(), Ui.Pixel(_editor.Canvas, button).ToArgb());

            // A left click at mid-width, 10 above the bottom, opens the colour menu listing the
            // active colours.
            Click(new PointF(bounds.X + bounds.Width / 2, bounds.Bottom - 10), MouseButtons.Left);
            var menu = Ui.ShownMenu();
            Assert.NotNull(menu);
            menu.Close();
            Ui.Item(menu.Items, "Plum").PerformClick();

            // In the stub this solves again at once, so the outputs hold the picked colour and its
            // name.
            picker.ExpireSolution(true);
            Assert.Equal(Color.FromArgb(142, 69, 133), picker.Params.Output[0].VolatileData.Single());
            Assert.Equal("Plum", picker.Params.Output[1].VolatileData.Single());
        }
    }
}
