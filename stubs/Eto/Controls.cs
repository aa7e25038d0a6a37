// Replacement of Eto for this project: stands in for Eto.Forms (the members the plug-in calls).
// Each control wraps a System.Windows.Forms control (ControlObject) that does the real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Drawing;
using SD = System.Drawing;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    public abstract class Widget : IDisposable
    {
        internal Widget(object controlObject) => ControlObject = controlObject;

        /// <summary>The Windows Forms object doing the work (a System.Windows.Forms.Control for controls).</summary>
        public object ControlObject { get; }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                Dispose(true);
                IsDisposed = true;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) (ControlObject as IDisposable)?.Dispose();
        }
    }

    public class Control : Widget
    {
        static SWF.ToolTip tips;
        internal static bool Arranging;
        internal readonly SWF.Control C;
        internal int W = -1, H = -1;
        Cursor _cursor;

        internal Control(SWF.Control c) : base(c)
        {
            C = c;
            c.MouseDown += (s, e) => OnMouseDown(new MouseEventArgs(e.Location));
            c.MouseMove += (s, e) => OnMouseMove(new MouseEventArgs(e.Location));
            c.MouseUp += (s, e) => OnMouseUp(new MouseEventArgs(e.Location));
            c.MouseEnter += (s, e) => MouseEnter?.Invoke(this, new MouseEventArgs(c.PointToClient(SWF.Control.MousePosition)));
            c.MouseLeave += (s, e) => MouseLeave?.Invoke(this, new MouseEventArgs(c.PointToClient(SWF.Control.MousePosition)));
            c.SizeChanged += (s, e) => OnSizeChanged(EventArgs.Empty);
            c.KeyDown += (s, e) =>
            {
                var k = e.KeyCode;
                var args = new KeyEventArgs(k == SWF.Keys.Left ? Keys.Left : k == SWF.Keys.Right ? Keys.Right
                    : k == SWF.Keys.Delete ? Keys.Delete : k == SWF.Keys.Back ? Keys.Backspace : Keys.None);
                KeyDown?.Invoke(this, args);
                e.Handled |= args.Handled;
            };
            c.HandleCreated += (s, e) => OnLoad(EventArgs.Empty);
        }

        public Container Parent { get; internal set; }

        public int Width
        {
            get => C.Width;
            set { W = value; if (value >= 0) C.Width = value; }
        }

        public int Height
        {
            get => C.Height;
            set { H = value; if (value >= 0) C.Height = value; }
        }

        public Size Size
        {
            get => new Size(C.Width, C.Height);
            set { Width = value.Width; Height = value.Height; }
        }

        public Color BackgroundColor { get => Color.From(C.BackColor); set => C.BackColor = value.ToSD(); }

        public string ToolTip { get => tips?.GetToolTip(C); set => (tips ??= new SWF.ToolTip()).SetToolTip(C, value); }

        public bool Enabled { get => C.Enabled; set => C.Enabled = value; }

        public Cursor Cursor
        {
            get => _cursor;
            set { _cursor = value; C.Cursor = value?.Native ?? SWF.Cursors.Default; }
        }

        public event EventHandler<MouseEventArgs> MouseDown;
        public event EventHandler<MouseEventArgs> MouseEnter;
        public event EventHandler<MouseEventArgs> MouseLeave;
        public event EventHandler<KeyEventArgs> KeyDown;

        public void Invalidate() => C.Invalidate();

        public void Focus() => C.Focus();

        /// <summary>Lays out again the window this control is in (once it is on screen).</summary>
        public void UpdateLayout()
        {
            var root = this;
            while (root.Parent != null) root = root.Parent;
            if (root.C.IsHandleCreated) (root as Container)?.Arrange();
        }

        protected virtual void OnLoad(EventArgs e) { }

        protected virtual void OnSizeChanged(EventArgs e) { }

        protected virtual void OnMouseDown(MouseEventArgs e) => MouseDown?.Invoke(this, e);

        protected virtual void OnMouseMove(MouseEventArgs e) { }

        protected virtual void OnMouseUp(MouseEventArgs e) { }

        /// <summary>Preferred size: the size set by the caller where given (-1 = auto), else the natural one.</summary>
        internal SD.Size Measure()
        {
            var n = W >= 0 && H >= 0 ? SD.Size.Empty : Natural();
            return new SD.Size(W >= 0 ? W : n.Width, H >= 0 ? H : n.Height);
        }

        internal virtual SD.Size Natural() => C.GetPreferredSize(SD.Size.Empty);

        internal SD.Size TextSize(int dw, int dh)
        {
            var s = SWF.TextRenderer.MeasureText(C.Text ?? "", C.Font);
            return new SD.Size(s.Width + dw, Math.Max(s.Height, C.Font.Height) + dh);
        }

        internal int LineHeight => C.Font.Height + 8;
    }

    public abstract class TextControl : Control
    {
        Font _font;

        internal TextControl(SWF.Control c) : base(c) { }

        public string Text { get => C.Text; set => C.Text = value; }

        public Font Font
        {
            get => _font;
            set { _font = value; if (value != null) C.Font = value.Native; }
        }
    }

    public enum TextAlignment { Left, Center }

    public enum WrapMode { Word }

    public enum VerticalAlign { Middle }

    public class Label : TextControl
    {
        TextAlignment _text;
        VerticalAlignment _vertical;

        public Label() : base(new SWF.Label { AutoSize = false, UseMnemonic = false }) { }

        public TextAlignment TextAlignment
        {
            get => _text;
            set { _text = value; Align(); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get => _vertical;
            set { _vertical = value; Align(); }
        }

        public VerticalAlign VerticalAlign
        {
            set => VerticalAlignment = VerticalAlignment.Center;
        }

        /// <summary>Labels wrap at words when narrower than their text (what Windows Forms labels do).</summary>
        public WrapMode Wrap { get; set; }

        void Align()
        {
            var middle = _vertical == VerticalAlignment.Center;
            ((SWF.Label)C).TextAlign = _text == TextAlignment.Center
                ? (middle ? SD.ContentAlignment.MiddleCenter : SD.ContentAlignment.TopCenter)
                : (middle ? SD.ContentAlignment.MiddleLeft : SD.ContentAlignment.TopLeft);
        }

        internal override SD.Size Natural() => TextSize(4, 4);
    }

    public class Button : TextControl
    {
        public Button() : base(new SWF.Button()) => C.Click += (s, e) => Click?.Invoke(this, EventArgs.Empty);

        public event EventHandler<EventArgs> Click;

        internal override SD.Size Natural()
        {
            var s = TextSize(20, 10);
            return new SD.Size(Math.Max(80, s.Width), Math.Max(26, s.Height));
        }
    }

    public class CheckBox : TextControl
    {
        public CheckBox() : base(new SWF.CheckBox()) => Box.CheckedChanged += (s, e) => CheckedChanged?.Invoke(this, EventArgs.Empty);

        SWF.CheckBox Box => (SWF.CheckBox)C;

        public bool? Checked { get => Box.Checked; set => Box.Checked = value ?? false; }

        public event EventHandler<EventArgs> CheckedChanged;

        internal override SD.Size Natural() => TextSize(24, 6);
    }

    public class TextBox : TextControl
    {
        readonly SWF.Label _placeholder = new SWF.Label
        {
            AutoSize = true, UseMnemonic = false, Location = new SD.Point(1, 1), ForeColor = SD.SystemColors.GrayText, BackColor = SD.Color.Transparent
        };

        public TextBox() : base(new SWF.TextBox())
        {
            C.Controls.Add(_placeholder);
            _placeholder.Click += (s, e) => C.Focus();
            C.TextChanged += (s, e) => ShowPlaceholder();
            C.GotFocus += (s, e) => ShowPlaceholder();
            C.LostFocus += (s, e) => ShowPlaceholder();
            ShowPlaceholder();
        }

        /// <summary>Grey hint shown while the box is empty and not focused.</summary>
        public string PlaceholderText
        {
            get => _placeholder.Text;
            set { _placeholder.Text = value; ShowPlaceholder(); }
        }

        void ShowPlaceholder() => _placeholder.Visible = C.Text.Length == 0 && !C.Focused && !string.IsNullOrEmpty(_placeholder.Text);

        internal override SD.Size Natural() => new SD.Size(150, LineHeight);
    }

    public class NumericStepper : Control
    {
        public NumericStepper() : base(new SWF.NumericUpDown { Minimum = -1000000000, Maximum = 1000000000 })
        {
            Box.ValueChanged += (s, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        SWF.NumericUpDown Box => (SWF.NumericUpDown)C;

        public double MinValue { get => (double)Box.Minimum; set => Box.Minimum = (decimal)value; }

        public double MaxValue { get => (double)Box.Maximum; set => Box.Maximum = (decimal)value; }

        public double Value { get => (double)Box.Value; set => Box.Value = Math.Max(Box.Minimum, Math.Min(Box.Maximum, (decimal)value)); }

        public int DecimalPlaces { get => Box.DecimalPlaces; set => Box.DecimalPlaces = value; }

        public double Increment { get => (double)Box.Increment; set => Box.Increment = (decimal)value; }

        public event EventHandler<EventArgs> ValueChanged;

        internal override SD.Size Natural() => new SD.Size(80, LineHeight);
    }

    /// <summary>A swatch button; a click opens the Windows Forms colour chooser (the alpha is kept).</summary>
    public class ColorPicker : Control
    {
        Color _value = Colors.Black;

        public ColorPicker() : base(new SWF.Button { FlatStyle = SWF.FlatStyle.Flat })
        {
            C.BackColor = SD.Color.Black;
            C.Click += (s, e) =>
            {
                using var dialog = new SWF.ColorDialog { Color = SD.Color.FromArgb(255, _value.ToSD()), FullOpen = true };
                if (dialog.ShowDialog(C.FindForm()) == SWF.DialogResult.OK)
                {
                    var c = dialog.Color;
                    Value = new Color(c.R / 255f, c.G / 255f, c.B / 255f, _value.A);
                }
            };
        }

        public bool AllowAlpha { get; set; }

        public Color Value
        {
            get => _value;
            set
            {
                var changed = !value.Equals(_value);
                _value = value;
                C.BackColor = SD.Color.FromArgb(255, value.ToSD());
                if (changed) ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> ValueChanged;

        internal override SD.Size Natural() => new SD.Size(60, 24);
    }

    public class Drawable : Panel
    {
        public Drawable()
        {
            C.Paint += (s, e) =>
            {
                var r = e.ClipRectangle;
                OnPaint(new PaintEventArgs(new Graphics(e.Graphics), new RectangleF(r.X, r.Y, r.Width, r.Height)));
            };
        }

        public bool CanFocus { get => ((Host)C).Focusable; set => ((Host)C).Focusable = value; }

        protected virtual void OnPaint(PaintEventArgs e) { }
    }

    public interface IListItem
    {
        string Text { get; }
        string Key { get; }
    }

    public class ListItem : IListItem
    {
        string _key;

        public string Text { get; set; }

        public string Key { get => _key ?? Text; set => _key = value; }

        public object Tag { get; set; }

        public override string ToString() => Text;
    }

    /// <summary>The items of a list control; they are also the items of the Windows Forms list.</summary>
    public class ListItemCollection : Collection<IListItem>
    {
        readonly IList _list;

        internal ListItemCollection(IList list) => _list = list;

        public void Add(string text) => Add(new ListItem { Text = text });

        internal void Forget() => base.ClearItems();

        protected override void InsertItem(int index, IListItem item)
        {
            base.InsertItem(index, item);
            _list.Insert(index, item);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            _list.RemoveAt(index);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _list.Clear();
        }
    }

    public abstract class ListControl : Control
    {
        readonly IList _list;

        internal ListControl(SWF.ListControl c, IList list) : base(c)
        {
            _list = list;
            Items = new ListItemCollection(list);
        }

        public ListItemCollection Items { get; }

        /// <summary>Objects shown by their text; SelectedValue gives the object itself.</summary>
        public IEnumerable<object> DataStore
        {
            get => _list.Cast<object>().ToList();
            set { Items.Forget(); _list.Clear(); foreach (var o in value ?? Enumerable.Empty<object>()) _list.Add(o); }
        }

        public int SelectedIndex { get => ((SWF.ListControl)C).SelectedIndex; set => ((SWF.ListControl)C).SelectedIndex = value; }

        public object SelectedValue
        {
            get => SelectedIndex >= 0 ? _list[SelectedIndex] : null;
            set => SelectedIndex = value == null ? -1 : _list.IndexOf(value);
        }

        public string SelectedKey
        {
            get => KeyOf(SelectedValue);
            set => SelectedIndex = value == null ? -1 : _list.Cast<object>().ToList().FindIndex(o => KeyOf(o) == value);
        }

        public event EventHandler<EventArgs> SelectedIndexChanged;

        static string KeyOf(object o) => o is IListItem item ? item.Key : o?.ToString();

        internal void OnSelectedIndexChanged() => SelectedIndexChanged?.Invoke(this, EventArgs.Empty);

        internal int WidestItem => _list.Cast<object>().Select(o => SWF.TextRenderer.MeasureText(o?.ToString() ?? "", C.Font).Width).DefaultIfEmpty(0).Max();
    }

    public class DropDown : ListControl
    {
        public DropDown() : this(SWF.ComboBoxStyle.DropDownList) { }

        internal DropDown(SWF.ComboBoxStyle style) : this(new SWF.ComboBox { DropDownStyle = style }) { }

        DropDown(SWF.ComboBox c) : base(c, c.Items) => c.SelectedIndexChanged += (s, e) => OnSelectedIndexChanged();

        internal override SD.Size Natural() => new SD.Size(Math.Max(100, WidestItem + 30), ((SWF.ComboBox)C).PreferredHeight);
    }

    /// <summary>An editable drop down.</summary>
    public class ComboBox : DropDown
    {
        public ComboBox() : base(SWF.ComboBoxStyle.DropDown) { }
    }

    public class ListBox : ListControl
    {
        public ListBox() : this(new SWF.ListBox { IntegralHeight = false }) { }

        ListBox(SWF.ListBox c) : base(c, c.Items) => c.SelectedIndexChanged += (s, e) => OnSelectedIndexChanged();

        internal override SD.Size Natural() => new SD.Size(Math.Max(150, WidestItem + 10), 100);
    }

    public abstract class MenuItem : Widget
    {
        internal MenuItem(SWF.ToolStripMenuItem item) : base(item) => item.Click += (s, e) => Click?.Invoke(this, EventArgs.Empty);

        internal SWF.ToolStripMenuItem Native => (SWF.ToolStripMenuItem)ControlObject;

        public string Text { get => Native.Text; set => Native.Text = value; }

        public bool Enabled { get => Native.Enabled; set => Native.Enabled = value; }

        public event EventHandler<EventArgs> Click;
    }

    public class ButtonMenuItem : MenuItem
    {
        public ButtonMenuItem() : base(new SWF.ToolStripMenuItem()) { }
    }

    public class ContextMenu : Widget
    {
        readonly SWF.ContextMenuStrip _menu;

        public ContextMenu() : this(new SWF.ContextMenuStrip()) { }

        ContextMenu(SWF.ContextMenuStrip menu) : base(menu)
        {
            _menu = menu;
            Items = Notify.Of<MenuItem>(() =>
            {
                _menu.Items.Clear();
                foreach (var item in Items) _menu.Items.Add(item.Native);
            });
        }

        public Collection<MenuItem> Items { get; }

        /// <summary>Opens the menu below the control; the menu also becomes that control's ContextMenuStrip.</summary>
        public void Show(Control relativeTo)
        {
            relativeTo.C.ContextMenuStrip = _menu;
            _menu.Show(relativeTo.C, new SD.Point(0, relativeTo.C.Height));
        }
    }

    public class Cursor
    {
        internal readonly SWF.Cursor Native;

        internal Cursor(SWF.Cursor cursor) => Native = cursor;
    }

    public static class Cursors
    {
        public static Cursor Default => new Cursor(SWF.Cursors.Default);
        public static Cursor Pointer => new Cursor(SWF.Cursors.Hand);
        public static Cursor Crosshair => new Cursor(SWF.Cursors.Cross);
    }

    public enum Keys { None, Left, Right, Delete, Backspace }

    public class KeyEventArgs : EventArgs
    {
        internal KeyEventArgs(Keys key) => Key = key;

        public Keys Key { get; }
        public bool Handled { get; set; }
    }

    public class MouseEventArgs : EventArgs
    {
        internal MouseEventArgs(SD.Point location) => Location = new PointF(location.X, location.Y);

        public PointF Location { get; }
    }

    public class PaintEventArgs : EventArgs
    {
        internal PaintEventArgs(Graphics graphics, RectangleF clipRectangle)
        {
            Graphics = graphics;
            ClipRectangle = clipRectangle;
        }

        public Graphics Graphics { get; }
        public RectangleF ClipRectangle { get; }
    }
}
