// Replacement of Eto for this project: stands in for the Eto.Forms grid view (a Windows Forms DataGridView)
// with its columns, text cells read through a binding, and drawable cells painted per row.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Eto.Drawing;
using SD = System.Drawing;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    public interface IIndirectBinding<T>
    {
        T GetValue(object dataItem);
    }

    public class IndirectBinding<T> : IIndirectBinding<T>
    {
        private readonly Func<object, T> _get;

        internal IndirectBinding(Func<object, T> get) => _get = get;

        public T GetValue(object dataItem) => _get(dataItem);
    }

    public static class Binding
    {
        /// <summary>Reads a value from an item through the (compiled) expression.</summary>
        public static IndirectBinding<TValue> Property<T, TValue>(Expression<Func<T, TValue>> propertyExpression)
        {
            var get = propertyExpression.Compile();
            return new IndirectBinding<TValue>(dataItem => dataItem is T item ? get(item) : default);
        }
    }

    public abstract class Cell
    {
        internal Cell() { }
    }

    public class TextBoxCell : Cell
    {
        public IIndirectBinding<string> Binding { get; set; }
    }

    public class DrawableCell : Cell
    {
        public event EventHandler<DrawableCellPaintEventArgs> Paint;

        internal void OnPaint(DrawableCellPaintEventArgs e) => Paint?.Invoke(this, e);
    }

    /// <summary>Paint arguments of a drawable cell: the grid's graphics, clipped to the cell; ClipRectangle is the cell in the grid.</summary>
    public class DrawableCellPaintEventArgs : PaintEventArgs
    {
        internal DrawableCellPaintEventArgs(Graphics graphics, RectangleF clipRectangle, object item) : base(graphics, clipRectangle) => Item = item;

        public object Item { get; }
    }

    /// <summary>
    /// Only None and Both exist here, while Eto's GridLines also has Horizontal and Vertical, which
    /// this stub cannot express.
    /// </summary>
    public enum GridLines { None, Both }

    public class GridColumn
    {
        public string HeaderText { get; set; }

        /// <summary>Fixed width; without one the column fills the space left.</summary>
        public int Width { get; set; } = -1;

        public Cell DataCell { get; set; }
        public bool Resizable { get; set; } = true;
        public bool AutoSize { get; set; } = true;
    }

    public class GridView<T> : Control where T : class
    {
        private readonly SWF.DataGridView _grid;
        private readonly List<GridColumn> _columns = new();
        private List<T> _data = new();
        private bool _filling;

        public GridView() : this(new SWF.DataGridView
        {
            ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
            RowHeadersVisible = false, MultiSelect = false, SelectionMode = SWF.DataGridViewSelectionMode.FullRowSelect,
            BackgroundColor = SD.SystemColors.Window, CellBorderStyle = SWF.DataGridViewCellBorderStyle.None
        }) { }

        private GridView(SWF.DataGridView grid) : base(grid)
        {
            _grid = grid;
            Columns = Notify.Of<GridColumn>(Rebuild);
            grid.SelectionChanged += (s, e) =>
            {
                if (!_filling) SelectionChanged?.Invoke(this, EventArgs.Empty);
            };
            grid.CellPainting += PaintCell;
            grid.HandleCreated += (s, e) =>
            {
                _filling = true;
                grid.BeginInvoke(new Action(Unselect));
            };
        }

        public Collection<GridColumn> Columns { get; }

        public IEnumerable<T> DataStore
        {
            get => _data;
            set
            {
                _data = value?.ToList() ?? new List<T>();
                Fill();
            }
        }

        public T SelectedItem => SelectedItems.FirstOrDefault();

        public IEnumerable<T> SelectedItems => _grid.SelectedRows.Cast<SWF.DataGridViewRow>().OrderBy(row => row.Index).Select(row => row.Tag as T).ToList();

        public bool ShowHeader
        {
            get => _grid.ColumnHeadersVisible;
            set => _grid.ColumnHeadersVisible = value;
        }

        public bool AllowMultipleSelection
        {
            get => _grid.MultiSelect;
            set => _grid.MultiSelect = value;
        }

        public int RowHeight
        {
            get => _grid.RowTemplate.Height;
            set
            {
                _grid.RowTemplate.Height = value;
                foreach (SWF.DataGridViewRow row in _grid.Rows) row.Height = value;
            }
        }

        public GridLines GridLines
        {
            get => _grid.CellBorderStyle == SWF.DataGridViewCellBorderStyle.None ? GridLines.None : GridLines.Both;
            set => _grid.CellBorderStyle = value == GridLines.Both ? SWF.DataGridViewCellBorderStyle.Single : SWF.DataGridViewCellBorderStyle.None;
        }

        public event EventHandler<EventArgs> SelectionChanged;

        private void Rebuild()
        {
            _columns.Clear();
            _columns.AddRange(Columns);
            _grid.Columns.Clear();
            foreach (var gridColumn in _columns)
            {
                var column = new SWF.DataGridViewTextBoxColumn
                {
                    HeaderText = gridColumn.HeaderText, SortMode = SWF.DataGridViewColumnSortMode.NotSortable,
                    Resizable = gridColumn.Resizable ? SWF.DataGridViewTriState.True : SWF.DataGridViewTriState.False
                };
                if (gridColumn.Width >= 0) column.Width = gridColumn.Width;
                else column.AutoSizeMode = SWF.DataGridViewAutoSizeColumnMode.Fill;
                _grid.Columns.Add(column);
            }
            Fill();
        }

        /// <summary>One row per item (the row's Tag); nothing is selected afterwards.</summary>
        private void Fill()
        {
            var hadSelection = _grid.SelectedRows.Count > 0;
            _filling = true;
            try
            {
                _grid.Rows.Clear();
                if (_grid.Columns.Count == 0) return;
                foreach (var item in _data)
                {
                    var values = _columns.Select(column => (object)(column.DataCell as TextBoxCell)?.Binding?.GetValue(item)).ToArray();
                    var row = _grid.Rows[_grid.Rows.Add(values)];
                    row.Tag = item;
                    row.Height = RowHeight;
                }
            }
            finally
            {
                Unselect();
            }
            if (hadSelection) SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Unselect()
        {
            _filling = true;
            _grid.ClearSelection();
            _grid.CurrentCell = null;
            _filling = false;
        }

        private void PaintCell(object sender, SWF.DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || e.ColumnIndex >= _columns.Count || !(_columns[e.ColumnIndex].DataCell is DrawableCell cell)) return;
            e.PaintBackground(e.ClipBounds, true);
            var bounds = e.CellBounds;
            var state = e.Graphics.Save();
            e.Graphics.IntersectClip(bounds);
            // These arguments carry only the graphics, the cell rectangle and the item, while
            // Eto's also report the cell's state, such as selection.
            cell.OnPaint(new DrawableCellPaintEventArgs(new Graphics(e.Graphics), new RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height), _grid.Rows[e.RowIndex].Tag));
            e.Graphics.Restore(state);
            e.Handled = true;
        }

        internal override SD.Size Natural()
        {
            var width = _columns.Sum(column => column.Width >= 0 ? column.Width : 100);
            var header = ShowHeader ? 24 : 0;
            return new SD.Size(Math.Max(200, width), header + Math.Max(3, Math.Min(8, _data.Count)) * RowHeight + 4);
        }
    }
}
