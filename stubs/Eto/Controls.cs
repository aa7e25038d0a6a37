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
        private static SWF.ToolTip _toolTips;
        internal static bool Arranging;
        internal readonly SWF.Control Native;
        internal int FixedWidth = -1;
        internal int FixedHeight = -1;
        private Cursor _cursor;

        internal Control(SWF.Control native) : base(native)
        {
            Native = native;
            native.MouseDown += (s, e) => OnMouseDown(new MouseEventArgs(e.Location));
            native.MouseMove += (s, e) => OnMouseMove(new MouseEventArgs(e.Location));
            native.MouseUp += (s, e) => OnMouseUp(new MouseEventArgs(e.Location));
            native.MouseEnter += (s, e) => MouseEnter?.Invoke(this, new MouseEventArgs(native.PointToClient(SWF.Control.MousePosition)));
            native.MouseLeave += (s, e) => MouseLeave?.Invoke(this, new MouseEventArgs(native.PointToClient(SWF.Control.MousePosition)));
            native.SizeChanged += (s, e) => OnSizeChanged(EventArgs.Empty);
            native.KeyDown += (s, e) =>
            {
                var key = e.KeyCode;
                // Only Left, Right, Delete and Backspace are passed on here, and every other key
                // arrives as Keys.None, whereas Eto's KeyDown reports the key actually pressed.
                var args = new KeyEventArgs(key == SWF.Keys.Left ? Keys.Left : key == SWF.Keys.Right ? Keys.Right
                    : key == SWF.Keys.Delete ? Keys.Delete : key == SWF.Keys.Back ? Keys.Backspace : Keys.None);
                KeyDown?.Invoke(this, args);
                e.Handled |= args.Handled;
            };
            native.HandleCreated += (s, e) => OnLoad(EventArgs.Empty);
        }

        public Container Parent { get; internal set; }

        public int Width
        {
            get => Native.Width;
            set
            {
                FixedWidth = value;
                if (value >= 0) Native.Width = value;
            }
        }

        public int Height
        {
            get => Native.Height;
            set
            {
                FixedHeight = value;
                if (value >= 0) Native.Height = value;
            }
        }

        public Size Size
        {
            get => new Size(Native.Width, Native.Height);
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        public Color BackgroundColor
        {
            get => Color.From(Native.BackColor);
            set => Native.BackColor = value.ToSD();
        }

        public string ToolTip
        {
            get => _toolTips?.GetToolTip(Native);
            set => (_toolTips ??= new SWF.ToolTip()).SetToolTip(Native, value);
        }

        public bool Enabled
        {
            get => Native.Enabled;
            set => Native.Enabled = value;
        }

        public Cursor Cursor
        {
            get => _cursor;
            set
            {
                _cursor = value;
                Native.Cursor = value?.Native ?? SWF.Cursors.Default;
            }
        }

        public event EventHandler<MouseEventArgs> MouseDown;
        public event EventHandler<MouseEventArgs> MouseEnter;
        public event EventHandler<MouseEventArgs> MouseLeave;
        public event EventHandler<KeyEventArgs> KeyDown;

        public void Invalidate() => Native.Invalidate();

        public void Focus() => Native.Focus();

        /// <summary>Lays out again the window this control is in (once it is on screen).</summary>
        public void UpdateLayout()
        {
            var root = this;
            while (root.Parent != null) root = root.Parent;
            if (root.Native.IsHandleCreated) (root as Container)?.Arrange();
        }

        protected virtual void OnLoad(EventArgs e) { }

        protected virtual void OnSizeChanged(EventArgs e) { }

        protected virtual void OnMouseDown(MouseEventArgs e) => MouseDown?.Invoke(this, e);

        protected virtual void OnMouseMove(MouseEventArgs e) { }

        protected virtual void OnMouseUp(MouseEventArgs e) { }

        /// <summary>Preferred size: the size set by the caller where given (-1 = auto), else the natural one.</summary>
        internal SD.Size Measure()
        {
            var natural = FixedWidth >= 0 && FixedHeight >= 0 ? SD.Size.Empty : Natural();
            return new SD.Size(FixedWidth >= 0 ? FixedWidth : natural.Width, FixedHeight >= 0 ? FixedHeight : natural.Height);
        }

        internal virtual SD.Size Natural() => Native.GetPreferredSize(SD.Size.Empty);

        internal SD.Size TextSize(int extraWidth, int extraHeight)
        {
            var text = SWF.TextRenderer.MeasureText(Native.Text ?? "", Native.Font);
            return new SD.Size(text.Width + extraWidth, Math.Max(text.Height, Native.Font.Height) + extraHeight);
        }

        internal int LineHeight => Native.Font.Height + 8;
    }

    public abstract class TextControl : Control
    {
        private Font _font;

        internal TextControl(SWF.Control native) : base(native) { }

        public string Text
        {
            get => Native.Text;
            set => Native.Text = value;
        }

        public Font Font
        {
            get => _font;
            set
            {
                _font = value;
                if (value != null) Native.Font = value.Native;
            }
        }
    }

    public enum TextAlignment { Left, Center }

    public enum WrapMode { Word }

    public enum VerticalAlign { Middle }

    public class Label : TextControl
    {
        private TextAlignment _textAlignment;
        private VerticalAlignment _verticalAlignment;

        public Label() : base(new SWF.Label { AutoSize = false, UseMnemonic = false }) { }

        public TextAlignment TextAlignment
        {
            get => _textAlignment;
            set
            {
                _textAlignment = value;
                Align();
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get => _verticalAlignment;
            set
            {
                _verticalAlignment = value;
                Align();
            }
        }

        public VerticalAlign VerticalAlign
        {
            // The value set is ignored, and any setting centres the text vertically, unlike Eto,
            // where the chosen alignment is applied.
            set => VerticalAlignment = VerticalAlignment.Center;
        }

        /// <summary>Labels wrap at words when narrower than their text (what Windows Forms labels do).</summary>
        public WrapMode Wrap { get; set; }

        private void Align()
        {
            var middle = _verticalAlignment == VerticalAlignment.Center;
            ((SWF.Label)Native).TextAlign = _textAlignment == TextAlignment.Center
                ? (middle ? SD.ContentAlignment.MiddleCenter : SD.ContentAlignment.TopCenter)
                : (middle ? SD.ContentAlignment.MiddleLeft : SD.ContentAlignment.TopLeft);
        }

        internal override SD.Size Natural() => TextSize(4, 4);
    }

    public class Button : TextControl
    {
        public Button() : base(new SWF.Button()) => Native.Click += (s, e) => Click?.Invoke(this, EventArgs.Empty);

        public event EventHandler<EventArgs> Click;

        internal override SD.Size Natural()
        {
            var size = TextSize(20, 10);
            return new SD.Size(Math.Max(80, size.Width), Math.Max(26, size.Height));
        }
    }

    public class CheckBox : TextControl
    {
        public CheckBox() : base(new SWF.CheckBox()) => Box.CheckedChanged += (s, e) => CheckedChanged?.Invoke(this, EventArgs.Empty);

        private SWF.CheckBox Box => (SWF.CheckBox)Native;

        public bool? Checked
        {
            get => Box.Checked;
            // A null value simply unchecks the box in this stub, whereas Eto's CheckBox shows the
            // indeterminate state for null when ThreeState is on.
            set => Box.Checked = value ?? false;
        }

        public event EventHandler<EventArgs> CheckedChanged;

        internal override SD.Size Natural() => TextSize(24, 6);
    }

    public class TextBox : TextControl
    {
        private readonly SWF.Label _placeholder = new SWF.Label
        {
            AutoSize = true, UseMnemonic = false, Location = new SD.Point(1, 1), ForeColor = SD.SystemColors.GrayText, BackColor = SD.Color.Transparent
        };

        public TextBox() : base(new SWF.TextBox())
        {
            Native.Controls.Add(_placeholder);
            _placeholder.Click += (s, e) => Native.Focus();
            Native.TextChanged += (s, e) => ShowPlaceholder();
            Native.GotFocus += (s, e) => ShowPlaceholder();
            Native.LostFocus += (s, e) => ShowPlaceholder();
            ShowPlaceholder();
        }

        /// <summary>Grey hint shown while the box is empty and not focused.</summary>
        public string PlaceholderText
        {
            get => _placeholder.Text;
            set
            {
                _placeholder.Text = value;
                ShowPlaceholder();
            }
        }

        private void ShowPlaceholder() => _placeholder.Visible = Native.Text.Length == 0 && !Native.Focused && !string.IsNullOrEmpty(_placeholder.Text);

        internal override SD.Size Natural() => new SD.Size(150, LineHeight);
    }

    public class NumericStepper : Control
    {
        /// <summary>
        /// Until MinValue or MaxValue is set, values here are held within -1,000,000,000 to
        /// 1,000,000,000, a limit Eto's stepper does not impose by default.
        /// </summary>
        public NumericStepper() : base(new SWF.NumericUpDown { Minimum = -1000000000, Maximum = 1000000000 })
        {
            Box.ValueChanged += (s, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private SWF.NumericUpDown Box => (SWF.NumericUpDown)Native;

        public double MinValue
        {
            get => (double)Box.Minimum;
            // The cast to decimal throws OverflowException for doubles beyond the decimal range,
            // such as double.MinValue, which Eto's double-based MinValue accepts (MaxValue and
            // Increment behave the same).
            set => Box.Minimum = (decimal)value;
        }

        public double MaxValue
        {
            get => (double)Box.Maximum;
            set => Box.Maximum = (decimal)value;
        }

        public double Value
        {
            get => (double)Box.Value;
            set => Box.Value = Math.Max(Box.Minimum, Math.Min(Box.Maximum, (decimal)value));
        }

        public int DecimalPlaces
        {
            get => Box.DecimalPlaces;
            set => Box.DecimalPlaces = value;
        }

        public double Increment
        {
            get => (double)Box.Increment;
            set => Box.Increment = (decimal)value;
        }

        public event EventHandler<EventArgs> ValueChanged;

        internal override SD.Size Natural() => new SD.Size(80, LineHeight);
    }

    /// <summary>A swatch button; a click opens the Windows Forms colour chooser, then, with AllowAlpha, a small window
    /// for the alpha (0 to 255, starting from the current one); without AllowAlpha, or when that window is cancelled,
    /// the alpha is kept.</summary>
    public class ColorPicker : Control
    {
        private Color _value = Colors.Black;

        public ColorPicker() : base(new SWF.Button { FlatStyle = SWF.FlatStyle.Flat })
        {
            Native.BackColor = SD.Color.Black;
            Native.Click += (s, e) =>
            {
                using var dialog = new SWF.ColorDialog { Color = SD.Color.FromArgb(255, _value.ToSD()), FullOpen = true };
                if (dialog.ShowDialog(Native.FindForm()) == SWF.DialogResult.OK)
                {
                    var chosen = dialog.Color;
                    var alpha = AllowAlpha ? ChooseAlpha() : _value.A;
                    Value = new Color(chosen.R / 255f, chosen.G / 255f, chosen.B / 255f, alpha);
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
                Native.BackColor = SD.Color.FromArgb(255, value.ToSD());
                if (changed) ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> ValueChanged;

        internal override SD.Size Natural() => new SD.Size(60, 24);

        /// <summary>The alpha chosen (0 to 1); the current one when the window is cancelled.</summary>
        private float ChooseAlpha()
        {
            var alphaBox = new SWF.NumericUpDown { Minimum = 0, Maximum = 255, Value = _value.ToSD().A, Location = new SD.Point(100, 12), Width = 80 };
            var okButton = new SWF.Button { Text = "OK", DialogResult = SWF.DialogResult.OK, Location = new SD.Point(12, 48) };
            var cancelButton = new SWF.Button { Text = "Cancel", DialogResult = SWF.DialogResult.Cancel, Location = new SD.Point(105, 48) };
            using var form = new SWF.Form
            {
                Text = "Alpha", FormBorderStyle = SWF.FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false,
                StartPosition = SWF.FormStartPosition.CenterParent, ClientSize = new SD.Size(195, 84), AcceptButton = okButton, CancelButton = cancelButton
            };
            form.Controls.Add(new SWF.Label { Text = "Alpha (0-255):", AutoSize = true, Location = new SD.Point(12, 15) });
            form.Controls.Add(alphaBox);
            form.Controls.Add(okButton);
            form.Controls.Add(cancelButton);
            if (form.ShowDialog(Native.FindForm()) != SWF.DialogResult.OK) return _value.A;
            return (float)alphaBox.Value / 255f;
        }
    }

    public class Drawable : Panel
    {
        public Drawable()
        {
            Native.Paint += (s, e) =>
            {
                var clip = e.ClipRectangle;
                OnPaint(new PaintEventArgs(new Graphics(e.Graphics), new RectangleF(clip.X, clip.Y, clip.Width, clip.Height)));
            };
        }

        public bool CanFocus
        {
            get => ((Host)Native).Focusable;
            set => ((Host)Native).Focusable = value;
        }

        protected virtual void OnPaint(PaintEventArgs e) { }
    }

    public interface IListItem
    {
        string Text { get; }
        string Key { get; }
    }

    public class ListItem : IListItem
    {
        private string _key;

        public string Text { get; set; }

        public string Key
        {
            get => _key ?? Text;
            set => _key = value;
        }

        public object Tag { get; set; }

        public override string ToString() => Text;
    }

    /// <summary>The items of a list control; they are also the items of the Windows Forms list.</summary>
    public class ListItemCollection : Collection<IListItem>
    {
        private readonly IList _list;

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
        private readonly IList _list;

        internal ListControl(SWF.ListControl native, IList list) : base(native)
        {
            _list = list;
            Items = new ListItemCollection(list);
        }

        public ListItemCollection Items { get; }

        /// <summary>Objects shown by their text; SelectedValue gives the object itself.</summary>
        public IEnumerable<object> DataStore
        {
            get => _list.Cast<object>().ToList();
            set
            {
                Items.Forget();
                _list.Clear();
                foreach (var item in value ?? Enumerable.Empty<object>()) _list.Add(item);
            }
        }

        public int SelectedIndex
        {
            get => ((SWF.ListControl)Native).SelectedIndex;
            set => ((SWF.ListControl)Native).SelectedIndex = value;
        }

        public object SelectedValue
        {
            get => SelectedIndex >= 0 ? _list[SelectedIndex] : null;
            set => SelectedIndex = value == null ? -1 : _list.IndexOf(value);
        }

        public string SelectedKey
        {
            get => KeyOf(SelectedValue);
            set => SelectedIndex = value == null ? -1 : _list.Cast<object>().ToList().FindIndex(item => KeyOf(item) == value);
        }

        public event EventHandler<EventArgs> SelectedIndexChanged;

        private static string KeyOf(object item) => item is IListItem listItem ? listItem.Key : item?.ToString();

        internal void OnSelectedIndexChanged() => SelectedIndexChanged?.Invoke(this, EventArgs.Empty);

        internal int WidestItem => _list.Cast<object>().Select(item => SWF.TextRenderer.MeasureText(item?.ToString() ?? "", Native.Font).Width).DefaultIfEmpty(0).Max();
    }

    public class DropDown : ListControl
    {
        public DropDown() : this(SWF.ComboBoxStyle.DropDownList) { }

        internal DropDown(SWF.ComboBoxStyle style) : this(new SWF.ComboBox { DropDownStyle = style }) { }

        private DropDown(SWF.ComboBox comboBox) : base(comboBox, comboBox.Items) => comboBox.SelectedIndexChanged += (s, e) => OnSelectedIndexChanged();

        internal override SD.Size Natural() => new SD.Size(Math.Max(100, WidestItem + 30), ((SWF.ComboBox)Native).PreferredHeight);
    }

    /// <summary>An editable drop down.</summary>
    public class ComboBox : DropDown
    {
        public ComboBox() : base(SWF.ComboBoxStyle.DropDown) { }
    }

    public class ListBox : ListControl
    {
        public ListBox() : this(new SWF.ListBox { IntegralHeight = false }) { }

        private ListBox(SWF.ListBox listBox) : base(listBox, listBox.Items) => listBox.SelectedIndexChanged += (s, e) => OnSelectedIndexChanged();

        internal override SD.Size Natural() => new SD.Size(Math.Max(150, WidestItem + 10), 100);
    }

    public abstract class MenuItem : Widget
    {
        internal MenuItem(SWF.ToolStripMenuItem item) : base(item) => item.Click += (s, e) => Click?.Invoke(this, EventArgs.Empty);

        internal SWF.ToolStripMenuItem Native => (SWF.ToolStripMenuItem)ControlObject;

        public string Text
        {
            get => Native.Text;
            set => Native.Text = value;
        }

        public bool Enabled
        {
            get => Native.Enabled;
            set => Native.Enabled = value;
        }

        public event EventHandler<EventArgs> Click;
    }

    public class ButtonMenuItem : MenuItem
    {
        public ButtonMenuItem() : base(new SWF.ToolStripMenuItem()) { }
    }

    public class ContextMenu : Widget
    {
        private readonly SWF.ContextMenuStrip _menu;

        public ContextMenu() : this(new SWF.ContextMenuStrip()) { }

        private ContextMenu(SWF.ContextMenuStrip menu) : base(menu)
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
            relativeTo.Native.ContextMenuStrip = _menu;
            _menu.Show(relativeTo.Native, new SD.Point(0, relativeTo.Native.Height));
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
