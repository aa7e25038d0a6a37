/*
 * Finds the Grasshopper document object under the mouse and returns it as type T, or null when
 * there is no document canvas, no viewport, no object at that point, or the object is not a T.
 */
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace PigMent
{
    public static class CanvasHelpers
    {
        public static T GetRelevantObject<T>(GH_Canvas canvas, MouseEventArgs e) where T : class, IGH_DocumentObject
        {
            if (canvas == null || !canvas.IsDocument) return null;

            var viewport = canvas?.Viewport;
            if (viewport == null) return null;

            var mouseEvent = new GH_CanvasMouseEvent(viewport, e);

            var attr = canvas.Document.FindAttribute(mouseEvent.CanvasLocation, false);
            return attr?.DocObject as T;
        }
    }
}
