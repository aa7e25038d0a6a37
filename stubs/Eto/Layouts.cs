// Replacement of Eto for this project: stands in for the Eto.Forms containers and layouts.
// Each container is a Windows Forms control; its children are placed by a small grid layout
// (rows and columns that keep their preferred size or scale), measured from the callers' sizes (-1 = auto).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Drawing;
using SD = System.Drawing;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    public enum Orientation { Horizontal, Vertical }

    public enum HorizontalAlignment { Left, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Stretch }

    public enum BorderType { None, Line }

    internal static class Notify
    {
        /// <summary>A collection that reports every change to its owner.</summary>
        public static Collection<T> Of<T>(Action changed)
        {
            var items = new ObservableCollection<T>();
            items.CollectionChanged += (s, e) => changed();
            return items;
        }
    }

    /// <summary>The Windows Forms panel behind Panel-like Eto controls.</summary>
    internal sealed class Host : SWF.Panel
    {
        public Host()
        {
            SetStyle(SWF.ControlStyles.SupportsTransparentBackColor | SWF.ControlStyles.OptimizedDoubleBuffer
                | SWF.ControlStyles.AllPaintingInWmPaint | SWF.ControlStyles.ResizeRedraw, true);
        }

        public bool Focusable
        {
            get => GetStyle(SWF.ControlStyles.Selectable);
            set { SetStyle(SWF.ControlStyles.Selectable, value); TabStop = value; }
        }

        protected override bool IsInputKey(SWF.Keys keyData) => Focusable || base.IsInputKey(keyData);
    }

    /// <summary>Rows and columns of controls; scaled rows and columns share the space left over.</summary>
    internal sealed class GridSpec
    {
        readonly List<(int Row, int Col, Control Control, HorizontalAlignment H, VerticalAlignment V)> _cells = new();
        internal readonly bool[] XScale, YScale;
        readonly SD.Size _spacing;
        readonly Padding _padding;

        public GridSpec(int columns, int rows, int spacingX, int spacingY, Padding padding)
        {
            XScale = new bool[columns];
            YScale = new bool[rows];
            _spacing = new SD.Size(spacingX, spacingY);
            _padding = padding;
        }

        public void Add(int row, int col, Control control, HorizontalAlignment h = HorizontalAlignment.Stretch, VerticalAlignment v = VerticalAlignment.Stretch)
            => _cells.Add((row, col, control, h, v));

        SD.Size[] Sizes(out int[] widths, out int[] heights)
        {
            widths = new int[XScale.Length];
            heights = new int[YScale.Length];
            var sizes = new SD.Size[_cells.Count];
            for (int i = 0; i < _cells.Count; i++)
            {
                var c = _cells[i];
                sizes[i] = c.Control?.Measure() ?? SD.Size.Empty;
                widths[c.Col] = Math.Max(widths[c.Col], sizes[i].Width);
                heights[c.Row] = Math.Max(heights[c.Row], sizes[i].Height);
            }
            return sizes;
        }

        static int Total(int[] lengths, int spacing) => lengths.Sum() + spacing * Math.Max(0, lengths.Length - 1);

        static void Spread(int[] lengths, bool[] scale, int extra)
        {
            var n = scale.Count(s => s);
            for (int i = 0, k = 0; i < lengths.Length && n > 0; i++)
            {
                if (scale[i])
                {
                    var share = ++k == n ? extra - extra / n * (n - 1) : extra / n;
                    lengths[i] = Math.Max(0, lengths[i] + share);
                }
            }
        }

        static int[] Starts(int[] lengths, int start, int spacing)
        {
            var starts = new int[lengths.Length];
            for (int i = 0; i < lengths.Length; i++)
            {
                starts[i] = start;
                start += lengths[i] + spacing;
            }
            return starts;
        }

        public SD.Size Measure()
        {
            Sizes(out var w, out var h);
            return new SD.Size(Total(w, _spacing.Width) + _padding.Horizontal, Total(h, _spacing.Height) + _padding.Vertical);
        }

        public void Arrange(SD.Rectangle area)
        {
            var sizes = Sizes(out var w, out var h);
            Spread(w, XScale, area.Width - _padding.Horizontal - Total(w, _spacing.Width));
            Spread(h, YScale, area.Height - _padding.Vertical - Total(h, _spacing.Height));
            var xs = Starts(w, area.X + _padding.Left, _spacing.Width);
            var ys = Starts(h, area.Y + _padding.Top, _spacing.Height);
            for (int i = 0; i < _cells.Count; i++)
            {
                var c = _cells[i];
                if (c.Control == null) continue;
                int cw = w[c.Col], ch = h[c.Row];
                int width = c.H == HorizontalAlignment.Stretch ? cw : Math.Min(cw, sizes[i].Width);
                int height = c.V == VerticalAlignment.Stretch ? ch : Math.Min(ch, sizes[i].Height);
                int x = xs[c.Col] + (c.H == HorizontalAlignment.Right ? cw - width : 0);
                int y = ys[c.Row] + (c.V == VerticalAlignment.Center ? (ch - height) / 2 : 0);
                c.Control.C.SetBounds(x, y, width, height);
                (c.Control as Container)?.Arrange();
            }
        }
    }

    public abstract class Container : Control
    {
        List<Control> _children = new();

        internal Container(SWF.Control c) : base(c)
        {
            c.Layout += (s, e) =>
            {
                if (!Arranging && c.IsHandleCreated) Arrange();
            };
        }

        internal abstract IEnumerable<Control> Children { get; }

        /// <summary>The area inside the control's own frame.</summary>
        internal virtual SD.Rectangle Inner => C.ClientRectangle;

        internal virtual GridSpec Spec() => null;

        /// <summary>Makes the Windows Forms children match the Eto children.</summary>
        internal void Sync()
        {
            var now = Children.Where(c => c != null).Distinct().ToList();
            foreach (var gone in _children.Except(now).Where(c => c.Parent == this))
            {
                gone.Parent = null;
                C.Controls.Remove(gone.C);
            }
            foreach (var added in now.Except(_children))
            {
                added.Parent = this;
                C.Controls.Add(added.C);
            }
            _children = now;
            UpdateLayout();
        }

        internal override SD.Size Natural()
        {
            var s = Spec().Measure();
            var inner = Inner;
            return new SD.Size(s.Width + C.Width - inner.Width, s.Height + C.Height - inner.Height);
        }

        /// <summary>Places the children and, through them, the whole tree below.</summary>
        internal void Arrange()
        {
            var outer = Arranging;
            Arranging = true;
            try
            {
                ArrangeChildren();
            }
            finally
            {
                Arranging = outer;
            }
        }

        internal virtual void ArrangeChildren() => Spec().Arrange(Inner);
    }

    public class Panel : Container
    {
        Control _content;

        public Panel() : this(new Host()) { }

        internal Panel(SWF.Control c) : base(c) { }

        public Control Content
        {
            get => _content;
            set { _content = value; Sync(); }
        }

        public Padding Padding { get; set; }

        internal override IEnumerable<Control> Children => new[] { _content };

        internal override GridSpec Spec()
        {
            var g = new GridSpec(1, 1, 0, 0, Padding);
            g.Add(0, 0, _content);
            g.XScale[0] = g.YScale[0] = true;
            return g;
        }
    }

    public class GroupBox : Panel
    {
        public GroupBox() : base(new SWF.GroupBox()) { }

        public string Text { get => C.Text; set => C.Text = value; }

        internal override SD.Rectangle Inner => C.DisplayRectangle;
    }

    public class Scrollable : Panel
    {
        public Scrollable() : base(new Host { AutoScroll = true }) { }

        public BorderType Border
        {
            get => ((Host)C).BorderStyle == SWF.BorderStyle.FixedSingle ? BorderType.Line : BorderType.None;
            set => ((Host)C).BorderStyle = value == BorderType.Line ? SWF.BorderStyle.FixedSingle : SWF.BorderStyle.None;
        }

        /// <summary>The content gets at least the visible area, more makes it scroll.</summary>
        internal override void ArrangeChildren()
        {
            var host = (Host)C;
            if (Content == null) return;
            var m = Content.Measure();
            var frame = host.BorderStyle == SWF.BorderStyle.None ? 0 : 2;
            int w = host.Width - frame - Padding.Horizontal, h = host.Height - frame - Padding.Vertical;
            if (m.Height > h) w -= SWF.SystemInformation.VerticalScrollBarWidth;
            if (m.Width > w) h -= SWF.SystemInformation.HorizontalScrollBarHeight;
            w = Math.Max(m.Width, w);
            h = Math.Max(m.Height, h);
            host.AutoScrollMinSize = new SD.Size(w + Padding.Horizontal, h + Padding.Vertical);
            var at = host.AutoScrollPosition;
            Content.C.SetBounds(at.X + Padding.Left, at.Y + Padding.Top, w, h);
            (Content as Container)?.Arrange();
        }
    }

    public class StackLayoutItem
    {
        internal readonly Control Control;
        internal readonly HorizontalAlignment? Alignment;
        internal readonly bool Expand;

        public StackLayoutItem(Control control, bool expand = false)
        {
            Control = control;
            Expand = expand;
        }

        public StackLayoutItem(Control control, HorizontalAlignment? alignment, bool expand = false) : this(control, expand)
        {
            Alignment = alignment;
        }

        public static implicit operator StackLayoutItem(Control control) => new StackLayoutItem(control);
    }

    public class StackLayout : Panel
    {
        public StackLayout() => Items = Notify.Of<StackLayoutItem>(Sync);

        public Orientation Orientation { get; set; } = Orientation.Vertical;
        public int Spacing { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }
        public Collection<StackLayoutItem> Items { get; }

        internal override IEnumerable<Control> Children => Items.Select(i => i?.Control);

        internal override GridSpec Spec()
        {
            var vertical = Orientation == Orientation.Vertical;
            int n = Items.Count;
            var g = vertical ? new GridSpec(1, n, 0, Spacing, Padding) : new GridSpec(n, 1, Spacing, 0, Padding);
            for (int i = 0; i < n; i++)
            {
                var item = Items[i];
                if (vertical)
                {
                    g.Add(i, 0, item.Control, item.Alignment ?? HorizontalContentAlignment);
                    g.YScale[i] = item.Expand;
                }
                else
                {
                    g.Add(0, i, item.Control, HorizontalAlignment.Stretch, VerticalContentAlignment);
                    g.XScale[i] = item.Expand;
                }
            }
            if (n > 0) (vertical ? g.XScale : g.YScale)[0] = true;
            return g;
        }
    }

    public class TableCell
    {
        internal readonly Control Control;
        internal readonly bool ScaleWidth;

        public TableCell(Control control = null, bool scaleWidth = false)
        {
            Control = control;
            ScaleWidth = scaleWidth;
        }

        public static implicit operator TableCell(Control control) => new TableCell(control);

        public static implicit operator TableCell(string text) => new TableCell(new Label { Text = text });
    }

    public class TableRow
    {
        internal TableLayout Owner;
        internal bool ScaleHeight;

        public TableRow(params TableCell[] cells)
        {
            Cells = Notify.Of<TableCell>(() => Owner?.Sync());
            foreach (var cell in cells) Cells.Add(cell);
        }

        public Collection<TableCell> Cells { get; }
    }

    /// <summary>A grid; when no column (row) is set to scale, the last one does.</summary>
    public class TableLayout : Container
    {
        public TableLayout() : base(new Host())
        {
            Rows = Notify.Of<TableRow>(() =>
            {
                foreach (var row in Rows) row.Owner = this;
                Sync();
            });
        }

        public Size Spacing { get; set; }
        public Padding Padding { get; set; }
        public Collection<TableRow> Rows { get; }

        internal override IEnumerable<Control> Children => Rows.SelectMany(r => r.Cells).Select(c => c?.Control);

        internal override GridSpec Spec()
        {
            var columns = Rows.Select(r => r.Cells.Count).DefaultIfEmpty(0).Max();
            var g = new GridSpec(columns, Rows.Count, Spacing.Width, Spacing.Height, Padding);
            for (int r = 0; r < Rows.Count; r++)
            {
                var cells = Rows[r].Cells;
                for (int c = 0; c < cells.Count; c++)
                {
                    g.Add(r, c, cells[c]?.Control);
                    g.XScale[c] |= cells[c]?.ScaleWidth == true;
                }
                g.YScale[r] = Rows[r].ScaleHeight;
            }
            if (columns > 0 && !g.XScale.Contains(true)) g.XScale[columns - 1] = true;
            if (Rows.Count > 0 && !g.YScale.Contains(true)) g.YScale[Rows.Count - 1] = true;
            return g;
        }
    }

    /// <summary>Builds nested tables: vertical sections take a row per control, horizontal rows a column per control.</summary>
    public class DynamicLayout : Panel
    {
        sealed class Section
        {
            public readonly List<List<(object Item, bool? X, bool? Y)>> Rows = new();
        }

        readonly Section _root = new();
        readonly Stack<(Section Section, List<(object, bool?, bool?)> Row)> _open = new();

        public DynamicLayout() => _open.Push((_root, null));

        public new Padding? Padding { get => base.Padding; set => base.Padding = value ?? default; }

        public Size? Spacing { get; set; }
        public Size? DefaultSpacing { get; set; }

        public void BeginVertical()
        {
            var section = new Section();
            Put(section, null, null);
            _open.Push((section, null));
        }

        public void EndVertical() => Close();

        public void BeginHorizontal()
        {
            var section = _open.Peek().Section;
            var row = new List<(object, bool?, bool?)>();
            section.Rows.Add(row);
            _open.Push((section, row));
        }

        public void EndHorizontal() => Close();

        public void Add(Control control, bool? xscale = null, bool? yscale = null)
        {
            Put(control, xscale, yscale);
            Build();
        }

        /// <summary>A row of its own (own columns); a null control is an expanding space.</summary>
        public void AddSeparateRow(params Control[] controls)
        {
            var section = new Section();
            section.Rows.Add(controls.Select(c => ((object)c, c == null ? true : (bool?)null, (bool?)null)).ToList());
            Put(section, null, null);
            Build();
        }

        void Put(object item, bool? x, bool? y)
        {
            var (section, row) = _open.Peek();
            if (row != null) row.Add((item, x, y));
            else section.Rows.Add(new List<(object, bool?, bool?)> { (item, x, y) });
        }

        void Close()
        {
            if (_open.Count > 1) _open.Pop();
            Build();
        }

        void Build()
        {
            if (_open.Count == 1) Content = Table(_root);
        }

        TableLayout Table(Section section)
        {
            var spacing = Spacing ?? DefaultSpacing ?? new Size(5, 5);
            var table = new TableLayout { Spacing = spacing };
            foreach (var row in section.Rows)
            {
                var cells = row.Select(i => new TableCell(i.Item as Control ?? (i.Item is Section s ? Table(s) : null), i.X == true));
                table.Rows.Add(new TableRow(cells.ToArray()) { ScaleHeight = row.Any(i => i.Y == true) });
            }
            return table;
        }
    }

    public class TabPage : Panel
    {
        public TabPage() : base(new SWF.TabPage()) { }

        public string Text { get => C.Text; set => C.Text = value; }
    }

    public class TabControl : Container
    {
        public TabControl() : base(new SWF.TabControl())
        {
            Pages = Notify.Of<TabPage>(Sync);
            Tabs.SelectedIndexChanged += (s, e) => SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        SWF.TabControl Tabs => (SWF.TabControl)C;

        public Collection<TabPage> Pages { get; }

        public int SelectedIndex => Tabs.SelectedIndex;

        public event EventHandler<EventArgs> SelectedIndexChanged;

        internal override IEnumerable<Control> Children => Pages;

        internal override SD.Rectangle Inner => Tabs.DisplayRectangle;

        internal override SD.Size Natural()
        {
            var m = Pages.Select(p => p.Measure()).ToList();
            var inner = Inner;
            return new SD.Size(m.Select(s => s.Width).DefaultIfEmpty(0).Max() + C.Width - inner.Width,
                m.Select(s => s.Height).DefaultIfEmpty(0).Max() + C.Height - inner.Height);
        }

        internal override void ArrangeChildren()
        {
            foreach (var page in Pages)
            {
                page.C.Bounds = Inner;
                page.Arrange();
            }
        }
    }
}
