using System;
using System.Collections.Generic;
using System.Linq;

namespace PigmentsCore.Domains.Colors
{
    /// <summary>
    /// A named multi-stop gradient: Colors[i] sits at GradientParams[i] (0..1); stops are kept in
    /// ascending position order.
    /// </summary>
    public class ColorGradient
    {
        /// <summary>
        /// The gradient's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// True: colors blend linearly between stops; false: they blend smoothly (eased), as in a Grasshopper gradient that is not Linear.
        /// </summary>
        public bool LinearInterpolation { get; set; } = true;

        /// <summary>
        /// The stop colors, parallel to GradientParams.
        /// </summary>
        public List<ColorData> Colors { get; } = new List<ColorData>();

        /// <summary>
        /// The stop positions (0..1), parallel to Colors.
        /// </summary>
        public List<double> GradientParams { get; } = new List<double>();

        /// <summary>
        /// Inserts a stop at its place in position order.
        /// </summary>
        public void AddStop(ColorData color, double position)
        {
            var index = GradientParams.FindIndex(p => p > position);
            if (index < 0)
            {
                index = GradientParams.Count;
            }
            Colors.Insert(index, color);
            GradientParams.Insert(index, position);
        }

        /// <summary>
        /// Removes a stop; a gradient keeps at least two stops.
        /// </summary>
        public void RemoveStopAt(int index)
        {
            if (Colors.Count > 2)
            {
                Colors.RemoveAt(index);
                GradientParams.RemoveAt(index);
            }
        }

        /// <summary>
        /// Replaces a stop's color and position in place (its index stays, as the editor's stop rows
        /// keep their indices while being edited).
        /// </summary>
        public void UpdateStop(int index, ColorData color, double position)
        {
            Colors[index] = color;
            GradientParams[index] = position;
        }

        /// <summary>
        /// Mirrors the gradient: each position t becomes 1 - t, the order stays ascending.
        /// </summary>
        public void ReverseGradient()
        {
            Colors.Reverse();
            GradientParams.Reverse();
            for (int i = 0; i < GradientParams.Count; i++)
            {
                GradientParams[i] = 1 - GradientParams[i];
            }
        }

        /// <summary>
        /// The color at position t, blended between the neighbouring stops as LinearInterpolation says.
        /// </summary>
        public ColorData GetInterpolatedColor(double t)
        {
            FindNeighbours(t, out var lo, out var hi);
            var span = GradientParams[hi] - GradientParams[lo];
            var f = span > 0 ? (t - GradientParams[lo]) / span : 0;
            if (!LinearInterpolation)
            {
                f = f * f * (3 - 2 * f);
            }
            ColorData a = Colors[lo], b = Colors[hi];
            return new ColorData
            {
                R = Blend(a.R, b.R, f),
                G = Blend(a.G, b.G, f),
                B = Blend(a.B, b.B, f),
                A = Blend(a.A, b.A, f)
            };
        }

        /// <summary>
        /// Paints the gradient from left to right across the rectangle, linear or smooth as
        /// LinearInterpolation says.
        /// </summary>
        public void FillEtoMultiStopGradient(Eto.Drawing.Graphics graphics, Eto.Drawing.RectangleF rect)
        {
            if (Colors.Count == 0 || rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            // About one strip per pixel; strips abut without overlap, so translucent colors stay even.
            var strips = (int)Math.Ceiling(rect.Width);
            var width = rect.Width / strips;
            for (int i = 0; i < strips; i++)
            {
                var color = GetInterpolatedColor((i + 0.5) / strips);
                using var brush = new Eto.Drawing.SolidBrush(color.ToEtoColor());
                graphics.FillRectangle(brush, new Eto.Drawing.RectangleF(rect.Left + i * width, rect.Top, width, rect.Height));
            }
        }

        /// <summary>
        /// Sorts the stops by position (stable).
        /// </summary>
        internal void SortStops()
        {
            var stops = Colors.Zip(GradientParams, (c, p) => (c, p)).OrderBy(s => s.p).ToList();
            Colors.Clear();
            Colors.AddRange(stops.Select(s => s.c));
            GradientParams.Clear();
            GradientParams.AddRange(stops.Select(s => s.p));
        }

        // lo: the last stop at or before t (else hi); hi: the first stop at or after t (else lo).
        // Works on positions alone, so it holds while a stop is moved past its neighbour.
        private void FindNeighbours(double t, out int lo, out int hi)
        {
            lo = -1;
            hi = -1;
            for (int i = 0; i < GradientParams.Count; i++)
            {
                var p = GradientParams[i];
                if (p <= t && (lo < 0 || p >= GradientParams[lo]))
                {
                    lo = i;
                }
                if (p >= t && (hi < 0 || p < GradientParams[hi]))
                {
                    hi = i;
                }
            }
            if (lo < 0)
            {
                lo = hi;
            }
            if (hi < 0)
            {
                hi = lo;
            }
        }

        private static int Blend(int a, int b, double f) => (int)Math.Round(a + (b - a) * f);
    }
}
