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
            set
            {
                SetStyle(SWF.ControlStyles.Selectable, value);
                TabStop = value;
            }
        }

        protected override bool IsInputKey(SWF.Keys keyData) => Focusable || base.IsInputKey(keyData);
    }

    /// <summary>Rows and columns of controls; scaled rows and columns share the space left over.</summary>
    internal sealed class GridSpec
    {
        private readonly List<(int Row, int Col, Control Control, HorizontalAlignment Horizontal, VerticalAlignment Vertical)> _cells = new();
        internal readonly bool[] XScale;
        internal readonly bool[] YScale;
        private readonly SD.Size _spacing;
        private readonly Padding _padding;

        public GridSpec(int columns, int rows, int spacingX, int spacingY, Padding padding)
        {
            XScale = new bool[columns];
            YScale = new bool[rows];
            _spacing = new SD.Size(spacingX, spacingY);
            _padding = padding;
        }

        public void Add(int row, int col, Control control, HorizontalAlignment horizontal = HorizontalAlignment.Stretch, VerticalAlignment vertical = VerticalAlignment.Stretch)
            => _cells.Add((row, col, control, horizontal, vertical));

        private SD.Size[] Sizes(out int[] widths, out int[] heights)
        {
            widths = new int[XScale.Length];
            heights = new int[YScale.Length];
            var sizes = new SD.Size[_cells.Count];
            for (int i = 0; i < _cells.Count; i++)
            {
                var cell = _cells[i];
                sizes[i] = cell.Control?.Measure() ?? SD.Size.Empty;
                widths[cell.Col] = Math.Max(widths[cell.Col], sizes[i].Width);
                heights[cell.Row] = Math.Max(heights[cell.Row], sizes[i].Height);
            }
            return sizes;
        }

        private static int Total(int[] lengths, int spacing) => lengths.Sum() + spacing * Math.Max(0, lengths.Length - 1);

        private static void Spread(int[] lengths, bool[] scale, int extra)
        {
            var scaled = scale.Count(isScaled => isScaled);
            for (int i = 0, shared = 0; i < lengths.Length && scaled > 0; i++)
            {
                if (scale[i])
                {
                    var share = ++shared == scaled ? extra - extra / scaled * (scaled - 1) : extra / scaled;
                    lengths[i] = Math.Max(0, lengths[i] + share);
                }
            }
        }

        private static int[] Starts(int[] lengths, int start, int spacing)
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
            Sizes(out var widths, out var heights);
            return new SD.Size(Total(widths, _spacing.Width) + _padding.Horizontal, Total(heights, _spacing.Height) + _padding.Vertical);
        }

        public void Arrange(SD.Rectangle area)
        {
            var sizes = Sizes(out var widths, out var heights);
            Spread(widths, XScale, area.Width - _padding.Horizontal - Total(widths, _spacing.Width));
            Spread(heights, YScale, area.Height - _padding.Vertical - Total(heights, _spacing.Height));
            var columnStarts = Starts(widths, area.X + _padding.Left, _spacing.Width);
            var rowStarts = Starts(heights, area.Y + _padding.Top, _spacing.Height);
            for (int i = 0; i < _cells.Count; i++)
            {
                var cell = _cells[i];
                if (cell.Control == null) continue;
                int cellWidth = widths[cell.Col];
                int cellHeight = heights[cell.Row];
                int width = cell.Horizontal == HorizontalAlignment.Stretch ? cellWidth : Math.Min(cellWidth, sizes[i].Width);
                int height = cell.Vertical == VerticalAlignment.Stretch ? cellHeight : Math.Min(cellHeight, sizes[i].Height);
                int left = columnStarts[cell.Col] + (cell.Horizontal == HorizontalAlignment.Right ? cellWidth - width : 0);
                int top = rowStarts[cell.Row] + (cell.Vertical == VerticalAlignment.Center ? (cellHeight - height) / 2 : 0);
                cell.Control.Native.SetBounds(left, top, width, height);
                (cell.Control as Container)?.Arrange();
            }
        }
    }

    public abstract class Container : Control
    {
        private List<Control> _children = new();

        internal Container(SWF.Control native) : base(native)
        {
            native.Layout += (s, e) =>
            {
                if (!Arranging && native.IsHandleCreated) Arrange();
            };
        }

        internal abstract IEnumerable<Control> Children { get; }

        /// <summary>The area inside the control's own frame.</summary>
        internal virtual SD.Rectangle Inner => Native.ClientRectangle;

        internal virtual GridSpec Spec() => null;

        /// <summary>Makes the Windows Forms children match the Eto children.</summary>
        internal void Sync()
        {
            var now = Children.Where(child => child != null).Distinct().ToList();
            foreach (var gone in _children.Except(now).Where(child => child.Parent == this))
            {
                gone.Parent = null;
                Native.Controls.Remove(gone.Native);
            }
            foreach (var added in now.Except(_children))
            {
                added.Parent = this;
                Native.Controls.Add(added.Native);
            }
            _children = now;
            UpdateLayout();
        }

        internal override SD.Size Natural()
        {
            var content = Spec().Measure();
            var inner = Inner;
            return new SD.Size(content.Width + Native.Width - inner.Width, content.Height + Native.Height - inner.Height);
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
        private Control _content;

        public Panel() : this(new Host()) { }

        internal Panel(SWF.Control native) : base(native) { }

        public Control Content
        {
            get => _content;
            set
            {
                _content = value;
                Sync();
            }
        }

        public Padding Padding { get; set; }

        internal override IEnumerable<Control> Children => new[] { _content };

        internal override GridSpec Spec()
        {
            var spec = new GridSpec(1, 1, 0, 0, Padding);
            spec.Add(0, 0, _content);
            spec.XScale[0] = spec.YScale[0] = true;
            return spec;
        }
    }

    public class GroupBox : Panel
    {
        public GroupBox() : base(new SWF.GroupBox()) { }

        public string Text
        {
            get => Native.Text;
            set => Native.Text = value;
        }

        internal override SD.Rectangle Inner => Native.DisplayRectangle;
    }

    public class Scrollable : Panel
    {
        /// <summary>
        /// Starts with no border, and BorderType has no Bezel here, whereas Eto's Scrollable uses a
        /// bezel border by default.
        /// </summary>
        public Scrollable() : base(new Host { AutoScroll = true }) { }

        public BorderType Border
        {
            get => ((Host)Native).BorderStyle == SWF.BorderStyle.FixedSingle ? BorderType.Line : BorderType.None;
            set => ((Host)Native).BorderStyle = value == BorderType.Line ? SWF.BorderStyle.FixedSingle : SWF.BorderStyle.None;
        }

        /// <summary>The content gets at least the visible area, more makes it scroll.</summary>
        internal override void ArrangeChildren()
        {
            var host = (Host)Native;
            if (Content == null) return;
            var wanted = Content.Measure();
            var frame = host.BorderStyle == SWF.BorderStyle.None ? 0 : 2;
            int width = host.Width - frame - Padding.Horizontal;
            int height = host.Height - frame - Padding.Vertical;
            if (wanted.Height > height) width -= SWF.SystemInformation.VerticalScrollBarWidth;
            if (wanted.Width > width) height -= SWF.SystemInformation.HorizontalScrollBarHeight;
            width = Math.Max(wanted.Width, width);
            height = Math.Max(wanted.Height, height);
            host.AutoScrollMinSize = new SD.Size(width + Padding.Horizontal, height + Padding.Vertical);
            var at = host.AutoScrollPosition;
            Content.Native.SetBounds(at.X + Padding.Left, at.Y + Padding.Top, width, height);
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

        internal override IEnumerable<Control> Children => Items.Select(item => item?.Control);

        internal override GridSpec Spec()
        {
            var vertical = Orientation == Orientation.Vertical;
            int count = Items.Count;
            var spec = vertical ? new GridSpec(1, count, 0, Spacing, Padding) : new GridSpec(count, 1, Spacing, 0, Padding);
            for (int i = 0; i < count; i++)
            {
                var item = Items[i];
                if (vertical)
                {
                    spec.Add(i, 0, item.Control, item.Alignment ?? HorizontalContentAlignment);
                    spec.YScale[i] = item.Expand;
                }
                else
                {
                    spec.Add(0, i, item.Control, HorizontalAlignment.Stretch, VerticalContentAlignment);
                    spec.XScale[i] = item.Expand;
                }
            }
            if (count > 0) (vertical ? spec.XScale : spec.YScale)[0] = true;
            return spec;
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

        internal override IEnumerable<Control> Children => Rows.SelectMany(row => row.Cells).Select(cell => cell?.Control);

        internal override GridSpec Spec()
        {
            var columns = Rows.Select(row => row.Cells.Count).DefaultIfEmpty(0).Max();
            var spec = new GridSpec(columns, Rows.Count, Spacing.Width, Spacing.Height, Padding);
            for (int row = 0; row < Rows.Count; row++)
            {
                var cells = Rows[row].Cells;
                for (int column = 0; column < cells.Count; column++)
                {
                    spec.Add(row, column, cells[column]?.Control);
                    spec.XScale[column] |= cells[column]?.ScaleWidth == true;
                }
                spec.YScale[row] = Rows[row].ScaleHeight;
            }
            if (columns > 0 && !spec.XScale.Contains(true)) spec.XScale[columns - 1] = true;
            if (Rows.Count > 0 && !spec.YScale.Contains(true)) spec.YScale[Rows.Count - 1] = true;
            return spec;
        }
    }

    /// <summary>Builds nested tables: vertical sections take a row per control, horizontal rows a column per control.</summary>
    public class DynamicLayout : Panel
    {
        private sealed class Section
        {
            public readonly List<List<(object Item, bool? XScale, bool? YScale)>> Rows = new();
        }

        private readonly Section _root = new();
        private readonly Stack<(Section Section, List<(object, bool?, bool?)> Row)> _open = new();

        public DynamicLayout() => _open.Push((_root, null));

        public new Padding? Padding
        {
            get => base.Padding;
            set => base.Padding = value ?? default;
        }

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
            section.Rows.Add(controls.Select(control => ((object)control, control == null ? true : (bool?)null, (bool?)null)).ToList());
            Put(section, null, null);
            Build();
        }

        private void Put(object item, bool? xscale, bool? yscale)
        {
            var (section, row) = _open.Peek();
            if (row != null) row.Add((item, xscale, yscale));
            else section.Rows.Add(new List<(object, bool?, bool?)> { (item, xscale, yscale) });
        }

        private void Close()
        {
            if (_open.Count > 1) _open.Pop();
            Build();
        }

        private void Build()
        {
            if (_open.Count == 1) Content = Table(_root);
        }

        private TableLayout Table(Section section)
        {
            var spacing = Spacing ?? DefaultSpacing ?? new Size(5, 5);
            var table = new TableLayout { Spacing = spacing };
            foreach (var row in section.Rows)
            {
                var cells = row.Select(cell => new TableCell(cell.Item as Control ?? (cell.Item is Section nested ? Table(nested) : null), cell.XScale == true));
                table.Rows.Add(new TableRow(cells.ToArray()) { ScaleHeight = row.Any(cell => cell.YScale == true) });
            }
            return table;
        }
    }

    public class TabPage : Panel
    {
        public TabPage() : base(new SWF.TabPage()) { }

        public string Text
        {
            get => Native.Text;
            set => Native.Text = value;
        }
    }

    public class TabControl : Container
    {
        public TabControl() : base(new SWF.TabControl())
        {
            Pages = Notify.Of<TabPage>(Sync);
            Tabs.SelectedIndexChanged += (s, e) => SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        private SWF.TabControl Tabs => (SWF.TabControl)Native;

        public Collection<TabPage> Pages { get; }

        /// <summary>
        /// Read-only in this stub, whereas Eto's TabControl also lets SelectedIndex be set to
        /// switch pages.
        /// </summary>
        public int SelectedIndex => Tabs.SelectedIndex;

        public event EventHandler<EventArgs> SelectedIndexChanged;

        internal override IEnumerable<Control> Children => Pages;

        internal override SD.Rectangle Inner => Tabs.DisplayRectangle;

        internal override SD.Size Natural()
        {
            var pageSizes = Pages.Select(page => page.Measure()).ToList();
            var inner = Inner;
            return new SD.Size(pageSizes.Select(size => size.Width).DefaultIfEmpty(0).Max() + Native.Width - inner.Width,
                pageSizes.Select(size => size.Height).DefaultIfEmpty(0).Max() + Native.Height - inner.Height);
        }

        internal override void ArrangeChildren()
        {
            foreach (var page in Pages)
            {
                page.Native.Bounds = Inner;
                page.Arrange();
            }
        }
    }
}
