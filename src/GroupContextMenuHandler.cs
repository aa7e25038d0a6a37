/*
 * Adds PigMent colour and gradient entries to the right-click menus of Grasshopper groups, panels,
 * colour swatches and gradient controls. Initialize hooks canvas creation, and each new canvas
 * then routes mouse events here. On macOS the menu opens on right MouseDown; elsewhere it opens on
 * right MouseUp unless the pointer moved more than two pixels since MouseDown. The handler finds
 * the clicked object through CanvasHelpers and builds a fresh ContextMenuStrip: first the object's
 * own Grasshopper items, then a PigMent submenu filled from the user's configured library.
 * Clicking an entry records an undo event, changes the object and refreshes the active canvas.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;
using Grasshopper;
using System.Linq;
using PigmentsCore.Domains.Rules;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using Grasshopper.Plugin;

namespace PigMent
{
    /// <summary>
    /// Adds contextual menu entries to Grasshopper groups, panels, gradient components and ColourSwatch components.
    /// The native Grasshopper menu items of the clicked object are shown first, followed by the pigment color options.
    /// </summary>
    public class GroupContextMenuHandler
    {
        /// <summary>
        /// Guards the CanvasCreated subscription. Every mouse handler also checks it, so after
        /// Cleanup hooked canvases stop reacting.
        /// </summary>
        private static bool _isHooked = false;
        /// <summary>
        /// Written on every MouseDown, whatever the button, and read by IsMouseDragOperation on the
        /// following MouseUp.
        /// </summary>
        private static Point _mouseDownPoint;

        /// <summary>
        /// Backing field for Enabled. Both mouse handlers return early while it is false.
        /// </summary>
        private static bool _isEnabled = true;

        // The menu of the last right-click, disposed when the next one is built
        private static ContextMenuStrip _shownMenu;

        /// <summary>
        /// Evaluated once per process. It decides whether menus open from OnMouseDown (macOS) or
        /// from OnCanvasMouseEvent (other platforms).
        /// </summary>
        private static readonly bool _isMac =
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

        /// <summary>Enable or disable custom group context menu injections at runtime.</summary>
        public static bool Enabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
            }
        }

        /// <summary>
        /// Subscribes to Grasshopper canvas events so we can intercept <see cref="GH_Group"/> right-clicks.
        /// </summary>
        public static void Initialize()
        {
            // Makes repeated calls harmless, so the CanvasCreated handler is added only once per
            // hook cycle.
            if (_isHooked) return;

            // Subscribe to CanvasCreated event to hook into new canvases
            Instances.CanvasCreated += OnCanvasCreated;
            _isHooked = true;
        }

        /// <summary>
        /// Runs for each newly created canvas. Canvases created before Initialize was called are
        /// never hooked.
        /// </summary>
        private static void OnCanvasCreated(GH_Canvas canvas)
        {
            if (canvas == null) return;

            // Subscribe to canvas mouse events for this new canvas
            canvas.MouseDown += OnMouseDown;
            // MouseDown is hooked as well, because it records the press position that the MouseUp
            // path uses to tell a click from a drag.
            canvas.MouseUp += OnCanvasMouseEvent;  // Fallback

            // Cleanup when canvas is disposed
            canvas.Disposed += (s, e) =>
            {
                // The sender is checked rather than the captured canvas, and both handlers are
                // removed, so a disposed canvas keeps no references to this static class.
                if (s is GH_Canvas c)
                {
                    c.MouseDown -= OnMouseDown;
                    c.MouseUp -= OnCanvasMouseEvent;
                }
            };
        }

        private static void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (!_isEnabled || !_isHooked) return;
            // Stored before the platform check, so the non-mac MouseUp path still has a reference
            // point for drag detection.
            _mouseDownPoint = new Point(e.X, e.Y);

            // On macOS the menu opens on the press itself, so no drag check applies here.
            if (_isMac && e.Button == MouseButtons.Right)
            {
                var canvas = sender as GH_Canvas;
                var target = CanvasHelpers.GetRelevantObject<IGH_DocumentObject>(canvas, e);
                if (target == null) return;

                // Only these four types get a menu; any other object under the cursor is ignored.
                // Groups get the auto-colour action, and gradients use the separate gradient menu
                // builder.
                if (target is GH_Group group)
                {
                    ShowCustomContextMenu(canvas, group, e.Location,
                        ApplyGroupColor,
                        ApplyGroupAutoColor);
                }
                else if (target is GH_ColourSwatch swatch)
                {
                    ShowCustomContextMenu(canvas, swatch, e.Location,
                        ApplyColorToSwatch);
                }
                else if (target is GH_Panel panel)
                {
                    ShowCustomContextMenu(canvas, panel, e.Location,
                        ApplyColorToPanel);
                }
                else if (target is GH_GradientControl gradient)
                {
                    ShowGradientContextMenu(canvas, gradient, e.Location,
                        ApplyColorToGradient);
                }
            }
        }

        /// <summary>Fallback for Windows where MouseUp always fires for right button.</summary>
        private static void OnCanvasMouseEvent(object sender, MouseEventArgs e)
        {
            if (!_isEnabled || !_isHooked) return;
            // macOS is handled entirely in OnMouseDown; returning here keeps one right-click from
            // opening two menus.
            if (_isMac) return;

            try
            {
                if (e.Button != MouseButtons.Right) return;
                // A right-button drag, such as panning, must not end with a menu popping up.
                if (IsMouseDragOperation(e)) return;

                var canvas = sender as GH_Canvas;
                // Any exception from here to the end of the dispatch is swallowed by the catch
                // below, so a failed lookup simply shows no menu.
                var target = CanvasHelpers.GetRelevantObject<IGH_DocumentObject>(canvas, e);
                if (target == null) return;

                // Create custom context menu with both Grasshopper and pigments items
                if (target is GH_Group group)
                {
                    ShowCustomContextMenu(canvas, group, e.Location,
                        ApplyGroupColor,
                        ApplyGroupAutoColor);
                }
                else if (target is GH_ColourSwatch swatch)
                {
                    ShowCustomContextMenu(canvas, swatch, e.Location,
                         ApplyColorToSwatch);
                }
                else if (target is GH_Panel panel)
                {
                    ShowCustomContextMenu(canvas, panel, e.Location,
                        ApplyColorToPanel);
                }
                else if (target is GH_GradientControl gradient)
                {
                    ShowGradientContextMenu(canvas, gradient, e.Location,
                        ApplyColorToGradient);
                }
            }
            catch (Exception)
            {
                // Silently fail to avoid disrupting normal Grasshopper operation
            }
        }

        /// <summary>Unhooks canvas events; safer when reloading plugins or switching canvases.</summary>
        public static void Cleanup()
        {
            if (_isHooked)
            {
                try
                {
                    Instances.CanvasCreated -= OnCanvasCreated;
                    _isHooked = false;
                }
                catch (Exception)
                {
                    // Silently ignore cleanup errors
                }
            }
        }

        /// <summary>
        /// With a 2-pixel threshold, a press at (100,100) and a release at (103,100) differ by 3 on
        /// X and count as a drag, while a release at (102,101) still counts as a click.
        /// </summary>
        private static bool IsMouseDragOperation(MouseEventArgs currentEvent)
        {
            // Check if the mouse moved significantly since the last MouseDown
            const int dragThreshold = 2; // Pixels of movement to consider it a drag
            return Math.Abs(currentEvent.X - _mouseDownPoint.X) > dragThreshold ||
                   Math.Abs(currentEvent.Y - _mouseDownPoint.Y) > dragThreshold;
        }

        /// <summary>
        /// Builds a merged context menu (native Grasshopper + custom color items) and shows it at the cursor position.
        /// </summary>
        private static void ShowCustomContextMenu<T>(GH_Canvas canvas, T targetObject, Point mouseLocation,
            Action<T, Color> applyColorAction, Action<T> applyAutoColorAction = null) where T : class, IGH_DocumentObject
        {
            // Ensure UI operations run on main thread if needed
            if (canvas?.InvokeRequired == true)
            {
                // Re-enters this same method on the canvas's UI thread with identical arguments,
                // then returns so the menu is not built twice.
                canvas.BeginInvoke(new Action(() => ShowCustomContextMenu(canvas, targetObject, mouseLocation,
                    applyColorAction, applyAutoColorAction)));
                return;
            }

            try
            {
                // Only one menu is kept alive at a time. The previous one, and the icons of its
                // PigMent items, are released before the new one is stored in _shownMenu.
                DisposeShownMenu();
                var contextMenu = _shownMenu = new ContextMenuStrip();

                // Add default Grasshopper context menu items first
                targetObject?.AppendMenuItems(contextMenu);
                // Native items are appended first, so the PigMent submenu always ends up last in
                // the menu.
                AddPigmentMenuItems(contextMenu, targetObject, applyColorAction, applyAutoColorAction);
                // The mouse location is in canvas client coordinates, while
                // ContextMenuStrip.Show(Point) expects screen coordinates.
                var screenPoint = canvas.PointToScreen(mouseLocation);
                contextMenu.Show(screenPoint);
            }
            catch (Exception)
            {
                // Fallback: if custom menu fails, don't show any menu to avoid interference
            }
        }

        /// <summary>
        /// Specialized version of <see cref="ShowCustomContextMenu"/> for gradient components.
        /// </summary>
        private static void ShowGradientContextMenu<T>(GH_Canvas canvas, T targetObject, Point mouseLocation,
            Action<T, ColorGradient> applyColorAction, Action<T> applyAutoColorAction = null) where T : class, IGH_DocumentObject
        {
            // Ensure UI operations run on main thread if needed
            if (canvas?.InvokeRequired == true)
            {
                canvas.BeginInvoke(new Action(() => ShowGradientContextMenu(canvas, targetObject, mouseLocation,
                    applyColorAction, applyAutoColorAction)));
                return;
            }

            try
            {
                DisposeShownMenu();
                // Same lifecycle as ShowCustomContextMenu: the previous menu is disposed and the
                // new one is remembered for the next right-click.
                var contextMenu = _shownMenu = new ContextMenuStrip();

                // Add default Grasshopper context menu items first
                targetObject?.AppendMenuItems(contextMenu);

                AddPigmentGradientItems(contextMenu, targetObject, applyColorAction, applyAutoColorAction);
                var screenPoint = canvas.PointToScreen(mouseLocation);
                contextMenu.Show(screenPoint);
            }
            catch (Exception)
            {
                // Fallback: if custom menu fails, don't show any menu to avoid interference
            }
        }

        /// <summary>
        /// Disposes the menu of the last right-click, with the icons of its PigMent items.
        /// </summary>
        private static void DisposeShownMenu()
        {
            if (_shownMenu == null) return;

            // Only top-level items whose text matches the two submenu captions are searched. Those
            // captions must stay identical to the ones in AddPigmentMenuItems and
            // AddPigmentGradientItems, or their icons are never disposed. The ToList snapshot
            // keeps the enumeration separate from the disposal.
            foreach (var pigmentMenu in _shownMenu.Items.OfType<ToolStripMenuItem>().Where(i => i.Text == "PigMent Colors" || i.Text == "PigMent Gradients").ToList())
                Helpers.DisposeItems(pigmentMenu.DropDownItems);
            _shownMenu.Dispose();
        }

        /// <summary>
        /// Appends the PigMent-specific submenu to an existing context menu.
        /// </summary>
        private static void AddPigmentMenuItems<T>(ContextMenuStrip menu, T target,
            Action<T, Color> applyColorAction, Action<T> applyAutoColorAction) where T : class, IGH_DocumentObject
        {
            // Its caption is the key DisposeShownMenu uses to find this submenu and free its
            // swatch icons.
            var pigmentMenu = new ToolStripMenuItem("PigMent Colors");

            AddDefaultColorItems(pigmentMenu, target, applyColorAction);

            // Gradient controls get only the library entries. Every other target also gets a
            // separator, an optional auto colour entry, a random colour entry and hex input.
            if (target is not GH_GradientControl)
            {
                pigmentMenu.DropDownItems.Add(new ToolStripSeparator());

                if (applyAutoColorAction != null)
                    AddAutoColorOption(pigmentMenu, target, applyAutoColorAction);

                AddRandomColorOption(pigmentMenu, target, applyColorAction);

                var hexItem = new ToolStripMenuItem("Apply Hex Color…");
                // Opens a modal hex prompt when clicked. The parsed colour goes through the same
                // apply action as the library entries.
                hexItem.Click += (s, e) => PromptAndApplyHex(target, applyColorAction);
                pigmentMenu.DropDownItems.Add(hexItem);
            }

            menu.Items.Add(pigmentMenu);
        }

        private static void AddPigmentGradientItems<T>(ContextMenuStrip menu, T target,
           Action<T, ColorGradient> applyColorAction, Action<T> applyAutoColorAction) where T : class, IGH_DocumentObject
        {
            var pigmentMenu = new ToolStripMenuItem("PigMent Gradients");

            AddDefaultGradientItems(pigmentMenu, target, applyColorAction);
            menu.Items.Add(pigmentMenu);
        }

        private static void PromptAndApplyHex<T>(T target, Action<T, Color> applyColorAction) where T : class, IGH_DocumentObject
        {
            // Builds a small modal dialog in code. The using declaration disposes the form and its
            // child controls when the method returns.
            using var dlg = new Form
            {
                Text = "Enter Hex Color",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MinimizeBox = false,
                MaximizeBox = false,
                ClientSize = new Size(260, 110)
            };

            var lbl = new Label { Text = "Hex (#RRGGBB or #AARRGGBB):", AutoSize = true, Location = new Point(10, 10) };
            var txt = new TextBox { Location = new Point(10, 35), Width = 230 };
            var okBtn = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(85, 70), Width = 75 };
            var cancelBtn = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(165, 70), Width = 75 };

            dlg.Controls.AddRange(new Control[] { lbl, txt, okBtn, cancelBtn });
            // Enter accepts the dialog and Escape cancels it, with no extra key handling needed.
            dlg.AcceptButton = okBtn;
            dlg.CancelButton = cancelBtn;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Cancel does nothing. OK with text that does not parse shows an error box and
                // leaves the target unchanged.
                if (TryParseHex(txt.Text, out var col))
                {
                    applyColorAction(target, col);
                }
                else
                {
                    MessageBox.Show("Invalid hex string.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Adds colors discovered in PigmentsCore’s ColorStore to the provided menu. Each entry is wrapped in a
        /// color swatch image created by <see cref="Helpers.CreateColorIcon"/>.
        /// </summary>
        private static void AddDefaultColorItems<T>(ToolStripMenuItem parentMenu, T target,
            Action<T, Color> applyColorAction) where T : class, IGH_DocumentObject
        {
            var lib = GetLibByComponent(target);
            // Which library is read depends on the target type, through GetLibByComponent.
            var colors = ColorStore.Instance.GetAllColorFromLib(lib);

            // Entries are sorted by name, so the menu order does not depend on the order of the
            // store.
            foreach (var cd in colors.OrderBy(c => c.Name))
            {
                var item = CreateColorMenuItem(cd.Name, cd.ToDrawingColor(), target, applyColorAction);
                parentMenu.DropDownItems.Add(item);
            }
        }

        private static void AddDefaultGradientItems<T>(ToolStripMenuItem parentMenu, T target,
            Action<T, ColorGradient> applyColorAction) where T : class, IGH_DocumentObject
        {
            var lib = GetLibByComponent(target);
            // Same pattern as AddDefaultColorItems, but it reads gradient definitions from
            // GradientStore for the library chosen for the target.
            var gradients = GradientStore.Instance.GetAllGradientFromLibrary(lib);

            foreach (var gl in gradients.OrderBy(c => c.Name))
            {
                var item = CreateColorGradientMenuItem(gl.Name, gl, target, applyColorAction);
                parentMenu.DropDownItems.Add(item);
            }
        }

        private static string GetLibByComponent<T>(T target) where T : class, IGH_DocumentObject
        {
            if (target is GH_Group)
                return UserSettings.Instance.DefaultGroupLib;
            if (target is GH_ColourSwatch)
                return UserSettings.Instance.DefaultSwatchesLib;
            if (target is GH_Panel)
                return UserSettings.Instance.DefaultPanelLib;
            if (target is GH_GradientControl)
                return UserSettings.Instance.DefaultGradientLib;

            // Returned for any target outside the four handled types.
            return "DefaultLibrary";
        }

        /// <summary>
        /// Inserts an “Apply Auto Color” action that invokes the supplied auto color handler.
        /// </summary>
        private static void AddAutoColorOption<T>(ToolStripMenuItem parentMenu, T target,
            Action<T> applyAutoColorAction)
            where T : class, IGH_DocumentObject
        {
            var autoColorItem = new ToolStripMenuItem("Apply Auto Color");
            autoColorItem.Click += (s, e) => applyAutoColorAction(target);
            parentMenu.DropDownItems.Add(autoColorItem);
        }

        private static void AddRandomColorOption<T>(ToolStripMenuItem parentMenu, T target,
            Action<T, Color> applyColorAction)
            where T : class, IGH_DocumentObject
        {
            var randomItem = new ToolStripMenuItem("Apply Random Color");

            randomItem.Click += (s, e) =>
            {
                // Groups and panels get alpha 150, so their contents stay visible. Swatches and
                // gradients get fully opaque colours.
                bool alpha = target is GH_Group || target is GH_Panel;
                var rand = new Random();
                // Each channel is drawn from 0 to 255 inclusive, because Next(256) has an
                // exclusive upper bound.
                var rndColor = Color.FromArgb(alpha ? 150 : 255, rand.Next(256), rand.Next(256), rand.Next(256));

                applyColorAction(target, rndColor);
            };

            parentMenu.DropDownItems.Add(randomItem);
        }


        private static ToolStripMenuItem CreateColorMenuItem<T>(string name, Color color, T target,
            Action<T, Color> applyColorAction) where T : class, IGH_DocumentObject
        {
            var item = new ToolStripMenuItem(name)
            {
                Image = Helpers.CreateColorIcon(color, 16, 16)
            };

            // The lambda captures this entry's colour and target, so each menu item applies its
            // own colour.
            item.Click += (s, e) => applyColorAction(target, color);
            return item;
        }

        private static ToolStripMenuItem CreateColorGradientMenuItem<T>(string name, ColorGradient gradient, T target,
            Action<T, ColorGradient> applyColorAction) where T : class, IGH_DocumentObject
        {
            var item = new ToolStripMenuItem(name)
            {
                Image = Helpers.CreateGradientIcon(gradient, 128, 16),
                ImageScaling = ToolStripItemImageScaling.None
            };

            item.Click += (s, e) => applyColorAction(target, gradient);
            return item;
        }

        /// <summary>
        /// Applies a color to a <see cref="GH_Panel"/> either directly or with zero transparency.
        /// </summary>
        private static void ApplyColorToPanel(GH_Panel panel, Color color)
        {
            // Records the undo event before the colour changes, so undo restores the previous
            // colour.
            panel.Attributes?.DocObject?.RecordUndoEvent("Apply Panel Color");

            if (UserSettings.Instance.ZeroTransparencyForPanels)
            {
                // Keeps the RGB channels and forces alpha to 255. For example, a random panel
                // colour with alpha 150 is applied fully opaque when this setting is on.
                var opaqueColor = Color.FromArgb(255, color.R, color.G, color.B);
                panel.Properties.Colour = opaqueColor;
            }
            else
            {
                panel.Properties.Colour = color;
            }

            Instances.ActiveCanvas?.Refresh();
        }

        /// <summary>
        /// Records an undo event and updates the <see cref="GH_Group"/>.Colour property.
        /// </summary>
        private static void ApplyGroupColor(GH_Group group, Color color)
        {
            group.Attributes?.DocObject?.RecordUndoEvent("Apply Group Color");
            group.Colour = color;

            Instances.ActiveCanvas?.Refresh();
        }

        private static void ApplyColorToGradient(GH_GradientControl gradient, ColorGradient colorGradient)
        {
            // A null gradient or null control leaves everything unchanged.
            if (colorGradient == null || gradient == null) return;

            gradient.Attributes?.DocObject?.RecordUndoEvent("Apply Gradient Color");

            // Convert ColorGradient to GH_Gradient format
            var parameters = colorGradient.GradientParams;
            // Each stop is converted channel by channel into System.Drawing colours. The result is
            // paired index by index with GradientParams.
            var colors = colorGradient.Colors.Select(c =>
                Color.FromArgb(c.A, c.R, c.G, c.B)).ToList();

            // A GH_Gradient is built only when there are at least two stops and exactly one colour
            // per parameter. For example, 3 params with 2 colours leaves the control's gradient as
            // it was.
            if (parameters.Count >= 2 && colors.Count == parameters.Count)
            {
                var ghGradient = new Grasshopper.GUI.Gradient.GH_Gradient(parameters, colors);
                ghGradient.Linear = colorGradient.LinearInterpolation;
                gradient.Gradient = ghGradient;
                Instances.ActiveCanvas?.Refresh();
            }
        }

        private static void ApplyColorToSwatch(GH_ColourSwatch swatch, Color color)
        {
            swatch.Attributes?.DocObject?.RecordUndoEvent("Apply Swatch Color");

            // Same alpha rule as for panels, but controlled by its own setting.
            if (UserSettings.Instance.ZeroTransparencyForSwatches)
            {
                var opaqueColor = Color.FromArgb(255, color.R, color.G, color.B);
                swatch.SwatchColour = opaqueColor;
            }
            else
            {
                swatch.SwatchColour = color;
            }
            // Expires the swatch so the solution is recomputed and downstream components receive
            // the new colour, not just a repainted canvas.
            swatch.ExpireSolution(true);
            Instances.ActiveCanvas?.Refresh();
        }

        private static void ApplyGroupAutoColor(GH_Group group)
        {
            group.Attributes?.DocObject?.RecordUndoEvent("Apply Auto Color");
            // Looks up a rule colour by the group's nickname. A null result leaves the colour
            // unchanged, though the canvas is still refreshed.
            var data = RuleStore.Instance.GetAutoColor(group.NickName);
            if (data != null)
            {
                group.Colour = data.ToDrawingColor();
            }
            Instances.ActiveCanvas?.Refresh();
        }

        private static bool TryParseHex(string hex, out Color color)
        {
            // The out colour is Color.Empty on every false return.
            color = Color.Empty;
            if (string.IsNullOrWhiteSpace(hex)) return false;
            // Surrounding whitespace and any leading '#' characters are removed, so "#ff8800" and
            // " ff8800 " parse the same way.
            hex = hex.Trim().TrimStart('#');

            // Only 6 or 8 hex digits are accepted. An 8-digit value above int.MaxValue parses into
            // a negative int, but the masked shifts below still pull out the correct bytes.
            if ((hex.Length != 6 && hex.Length != 8) || !int.TryParse(hex,
                    System.Globalization.NumberStyles.HexNumber, null, out int rgb))
                return false;

            if (hex.Length == 8)
            {
                // AARRGGBB order. For example, "80FF0000" gives alpha 128, red 255, green 0 and
                // blue 0.
                color = Color.FromArgb((rgb >> 24) & 0xFF, (rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
            }
            else
            {
                // Six digits are read as RRGGBB with alpha forced to 255.
                color = Color.FromArgb(255, (rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
            }
            return true;
        }
    }

    /// <summary>
    /// Icon drawing and disposal shared by the context menu code. Callers own the bitmaps these
    /// methods return.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Disposes the items of a menu and the icons drawn for them.
        /// </summary>
        public static void DisposeItems(ToolStripItemCollection items)
        {
            // Loops over a snapshot list rather than the live collection, so disposing an item
            // cannot disturb the loop. Each image is disposed before its item.
            foreach (var item in items.Cast<ToolStripItem>().ToList())
            {
                item.Image?.Dispose();
                item.Dispose();
            }
        }

        public static Image CreateColorIcon(Color color, int width = 16, int height = 16)
        {
            // The caller owns the returned bitmap. Menus built here release it through
            // DisposeItems.
            var bmp = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                using (var br = new SolidBrush(color))
                    g.FillRectangle(br, 2, 2, width - 4, height - 4);
                using (var pen = new Pen(Color.Black, 1))
                    g.DrawRectangle(pen, 2, 2, width - 4, height - 4);
            }
            return bmp;
        }

        public static Image CreateGradientIcon(ColorGradient gradient, int width = 32, int height = 16)
        {
            var bmp = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);

                var rect = new Rectangle(2, 2, width - 4, height - 4);
                // With fewer than two colours only the black outline is drawn and the inside stays
                // transparent.
                if (gradient.Colors.Count >= 2)
                {
                    var start = Color.FromArgb(gradient.Colors[0].A, gradient.Colors[0].R, gradient.Colors[0].G, gradient.Colors[0].B);
                    var end = Color.FromArgb(gradient.Colors[gradient.Colors.Count - 1].A, gradient.Colors[gradient.Colors.Count - 1].R,
                                           gradient.Colors[gradient.Colors.Count - 1].G, gradient.Colors[gradient.Colors.Count - 1].B);

                    // With exactly two colours, this brush alone draws a plain horizontal blend
                    // from the first colour to the last.
                    using (var brush = new LinearGradientBrush(rect, start, end, LinearGradientMode.Horizontal))
                    {
                        // Three or more stops replace the two-colour blend with a ColorBlend. Each
                        // colour sits at its position from GradientParams, which therefore needs
                        // at least as many entries as Colors.
                        if (gradient.Colors.Count > 2)
                        {
                            var blend = new ColorBlend(gradient.Colors.Count);
                            for (int i = 0; i < gradient.Colors.Count; i++)
                            {
                                blend.Colors[i] = Color.FromArgb(gradient.Colors[i].A, gradient.Colors[i].R, gradient.Colors[i].G, gradient.Colors[i].B);
                                blend.Positions[i] = (float)gradient.GradientParams[i];
                            }
                            brush.InterpolationColors = blend;
                        }
                        g.FillRectangle(brush, rect);
                    }
                }

                using (var pen = new Pen(Color.Black, 1))
                    g.DrawRectangle(pen, 2, 2, width - 4, height - 4);
            }
            return bmp;
        }
    }
}
