/*
 * Turns Alt+F7 to Alt+F12 on a Grasshopper canvas into a new group around the selected objects,
 * coloured with the color that ShortcutStore binds to that key. Initialize hooks CanvasCreated
 * once; each new canvas gets a KeyUp handler, which is detached when that canvas is disposed.
 * Cleanup only unhooks CanvasCreated, so handlers already on existing canvases stay until those
 * canvases are disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using PigmentsCore.Core;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Shortcut;

#nullable enable

namespace PigMent
{
    public class ShortCutHandler
    {
        private static bool _isHooked;

        public static void Initialize()
        {
            if (_isHooked)
                return;

            Instances.CanvasCreated += OnCanvasCreated;
            _isHooked = true;
        }

        public static void Cleanup()
        {
            if (!_isHooked)
                return;

            Instances.CanvasCreated -= OnCanvasCreated;
            _isHooked = false;
        }

        private static void OnCanvasCreated(GH_Canvas canvas)
        {
            if (canvas == null)
                return;

            canvas.KeyUp += OnKeyUp;

            canvas.Disposed += (s, e) =>
            {
                if (s is GH_Canvas disposedCanvas)
                    disposedCanvas.KeyUp -= OnKeyUp;
            };
        }

        private static void OnKeyUp(object? sender, KeyEventArgs e)
        {
            if (!IsValidShortcut(e))
                return;

            if (!UserSettings.Instance.ShortcutsEnabled)
                return;

            // The enum name is the lookup key; Alt+F9 gives "F9".
            string key = e.KeyCode.ToString();
            ColorData? colorData = null;
            try
            {
                // A key with no bound color ends quietly, while a store exception is shown to the
                // user.
                colorData = ShortcutStore.Instance.GetColorByShortcut(key);
                if (colorData == null)
                    return;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Shortcut error: {ex.Message}", "Shortcut Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var canvas = sender as GH_Canvas;
            GH_Document? doc = canvas?.Document;
            if (doc == null) return;

            var selectedObjects = doc.SelectedObjects().ToList();
            if (!selectedObjects.Any()) return;

            CreateColoredGroup(doc, selectedObjects, colorData);

            // It works better with this because the canvas.Invalidate doesnt work so well
            canvas!.Refresh();

            // The key is marked handled only after a group has been created.
            e.SuppressKeyPress = true;
            e.Handled = true;
        }

        private static bool IsValidShortcut(KeyEventArgs e)
        {
            // F7 to F12 are consecutive Keys values, so this range covers six keys; other
            // modifiers are not checked, so Ctrl+Alt+F8 also matches.
            return e.Alt && e.KeyCode >= Keys.F7 && e.KeyCode <= Keys.F12;
        }


        private static void CreateColoredGroup(GH_Document doc, List<IGH_DocumentObject> selectedObjects, ColorData colorData)
        {
            // The group gets an empty nickname and takes its colour from the shortcut's color.
            var group = new GH_Group { NickName = "", Colour = colorData.ToDrawingColor() };

            // Membership is by InstanceGuid, one entry for each selected object.
            foreach (var obj in selectedObjects)
                group.AddObject(obj.InstanceGuid);

            doc.AddObject(group, false, 0);
        }
    }
}
