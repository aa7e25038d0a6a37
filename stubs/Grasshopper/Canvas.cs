// Stand-in for Grasshopper (not the real SDK): the canvas control, its mouse events and gradients.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Grasshopper.GUI
{
    public class GH_CanvasMouseEvent : EventArgs
    {
        /// <summary>
        /// Only the canvas location is kept here, while Grasshopper's mouse event also carries the
        /// button and the control location.
        /// </summary>
        public GH_CanvasMouseEvent(GH_Viewport vp, MouseEventArgs e_args)
        {
            CanvasLocation = vp.UnprojectPoint(e_args.Location);
        }

        public PointF CanvasLocation { get; }
    }
}

namespace Grasshopper.GUI.Gradient
{
    public class GH_Gradient
    {
        private readonly double[] _parameters;
        private readonly Color[] _colours;

        public GH_Gradient() : this(new[] { 0.0, 0.5, 1.0 }, new[] { Color.Red, Color.Yellow, Color.LimeGreen }) { }

        public GH_Gradient(IEnumerable<double> parameters, IEnumerable<Color> colours)
        {
            var grips = parameters.Zip(colours, (t, c) => (t, c)).OrderBy(g => g.t).ToArray();
            _parameters = grips.Select(g => g.t).ToArray();
            _colours = grips.Select(g => g.c).ToArray();
        }

        public bool Linear { get; set; } = true;
        public int GripCount => _parameters.Length;

        /// <summary>The colour at t: linear between grips, smooth when not Linear.</summary>
        public Color ColourAt(double t)
        {
            var i = 0;
            while (i < GripCount && _parameters[i] < t)
                i++;
            if (i == 0 || i == GripCount)
                return GripCount == 0 ? Color.Empty : _colours[Math.Min(i, GripCount - 1)];
            var span = _parameters[i] - _parameters[i - 1];
            var f = span > 0 ? (t - _parameters[i - 1]) / span : 1;
            if (!Linear)
                f = f * f * (3 - 2 * f);
            Color a = _colours[i - 1], b = _colours[i];
            int Mix(int x, int y) => (int)Math.Round(x + (y - x) * f);
            return Color.FromArgb(Mix(a.A, b.A), Mix(a.R, b.R), Mix(a.G, b.G), Mix(a.B, b.B));
        }
    }
}

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { Wires, Objects }

    public enum GH_ObjectResponse { Ignore, Handled }

    /// <summary>The stand-in canvas neither pans nor zooms: canvas and control coordinates are the same.</summary>
    public class GH_Viewport
    {
        public PointF UnprojectPoint(PointF controlPoint) => controlPoint;

        public PointF ProjectPoint(PointF canvasPoint) => canvasPoint;
    }

    /// <summary>Draws the document's objects plainly (groups behind, in their colour) and selects on left click
    /// (Ctrl adds); a mouse-down goes to the attributes under the mouse first.</summary>
    public class GH_Canvas : Control
    {
        private static readonly Pen Selection = new Pen(Color.FromArgb(0, 160, 0), 2);
        private GH_Document _document;

        public GH_Canvas()
        {
            SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.FromArgb(212, 212, 212);
        }

        public GH_Document Document
        {
            get => _document;
            set
            {
                _document = value;
                Invalidate();
            }
        }

        public bool IsDocument => _document != null;
        public GH_Viewport Viewport { get; } = new GH_Viewport();

        /// <summary>The graphics being painted on, during a paint only.</summary>
        public Graphics Graphics { get; private set; }

        protected override bool IsInputKey(Keys keyData) => true;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            if (_document != null)
            {
                var canvasEvent = new GH_CanvasMouseEvent(Viewport, e);
                var hit = _document.FindAttribute(canvasEvent.CanvasLocation, true);
                if (hit?.RespondToMouseDown(this, canvasEvent) != GH_ObjectResponse.Handled && e.Button == MouseButtons.Left)
                {
                    if ((ModifierKeys & Keys.Control) == 0)
                        foreach (var obj in _document.Objects)
                            obj.Attributes.Selected = false;
                    if (hit != null)
                        hit.Selected = true;
                    Invalidate();
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_document == null)
                return;
            Graphics = e.Graphics;
            Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            var groups = _document.Objects.OfType<GH_Group>().ToList();
            var others = _document.Objects.Where(o => o is not GH_Group).ToList();
            foreach (var group in groups)
                PaintGroup(group);
            foreach (var channel in new[] { GH_CanvasChannel.Wires, GH_CanvasChannel.Objects })
                foreach (var obj in others)
                    if (obj is GH_Component)
                        obj.Attributes.RenderToCanvas(this, channel);
                    else if (channel == GH_CanvasChannel.Objects)
                        PaintObject(obj);
            foreach (var obj in _document.SelectedObjects())
                Graphics.DrawRectangle(Selection, Rectangle.Round(RectangleF.Inflate(obj.Attributes.Bounds, 2, 2)));
            Graphics = null;
        }

        private void PaintGroup(GH_Group group)
        {
            var bounds = group.Attributes.Bounds;
            using var fill = new SolidBrush(group.Colour);
            using var edge = new Pen(Color.FromArgb(255, group.Colour));
            Graphics.FillRectangle(fill, bounds);
            Graphics.DrawRectangle(edge, Rectangle.Round(bounds));
            Graphics.DrawString(group.NickName, GH_FontServer.Standard, Brushes.Black, bounds.X + 4, bounds.Y + 4);
        }

        private void PaintObject(IGH_DocumentObject obj)
        {
            var bounds = obj.Attributes.Bounds;
            var inner = RectangleF.Inflate(bounds, -4, -4);
            Graphics.FillRectangle(Brushes.Gainsboro, bounds);
            switch (obj)
            {
                case GH_Panel panel:
                    using (var fill = new SolidBrush(panel.Properties.Colour))
                        Graphics.FillRectangle(fill, bounds);
                    Graphics.DrawString(panel.NickName, GH_FontServer.Standard, Brushes.Black, inner);
                    break;
                case GH_ColourSwatch swatch:
                    using (var fill = new SolidBrush(swatch.SwatchColour))
                        Graphics.FillRectangle(fill, inner);
                    break;
                case GH_GradientControl control:
                    for (var x = 0; x < (int)inner.Width; x++)
                        using (var pen = new Pen(control.Gradient.ColourAt(x / (inner.Width - 1))))
                            Graphics.DrawLine(pen, inner.X + x, inner.Top, inner.X + x, inner.Bottom);
                    break;
            }
            Graphics.DrawRectangle(Pens.Black, Rectangle.Round(bounds));
        }
    }
}
