/*
 * A gradient editor built on Eto.Forms. GradientEditorControl owns a ColorGradient and shows it in
 * three ways: a drawn preview strip with draggable handles, a scrolling list of per-stop rows, and
 * a row of action buttons. Each edit handler first changes the gradient, then refreshes the views
 * and raises GradientChanged. GradientPreviewControl builds its own handle list from
 * GradientParams. It reports drags, key nudges, deletions, selections and clicks on the strip back
 * to the editor through events that carry the stop index. Stop rows, handles and gradient entries
 * share the same index i, so any change in the number of stops rebuilds the stop rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Eto.Drawing;
using PigmentsCore.Domains.Colors;
using MathF = System.Math;

public class GradientEditorControl : Panel
{
    /// <summary>
    /// The edited gradient. The Gradient setter replaces it and then RefreshUI may add stops to it,
    /// so the caller's object can be mutated.
    /// </summary>
    private ColorGradient _gradient;
    private StackLayout _stopsContainer;
    private GradientPreviewControl _previewControl;
    /// <summary>
    /// Holds one row per gradient stop, in stop order, so _stopControls[i] edits stop i.
    /// UpdateStopControls clears and refills it together with _stopsContainer.
    /// </summary>
    private List<GradientStopControl> _stopControls;
    private NumericStepper _angleInput;
    private CheckBox _isLinearCheckbox;

    public ColorGradient Gradient
    {
        get => _gradient;
        set
        {
            // RefreshUI runs after the assignment, so an empty or single-stop gradient gets
            // default stops before it is displayed.
            _gradient = value;
            RefreshUI();
        }
    }

    public event EventHandler GradientChanged;

    public GradientEditorControl()
    {
        // _gradient must be set before InitializeComponent, because the checkbox reads
        // LinearInterpolation while it is being built. RefreshUI must run after
        // InitializeComponent, because it uses _stopsContainer and _previewControl.
        _gradient = new ColorGradient { Name = "New Gradient" };
        _stopControls = new List<GradientStopControl>();

        InitializeComponent();
        RefreshUI();
    }

    private void InitializeComponent()
    {
        var previewSection = CreatePreviewSection();
        var stopsSection = CreateStopsSection();
        var controlsSection = CreateControlsSection();

        var mainLayout = new StackLayout
        {
            Orientation = Orientation.Vertical,
            Spacing = 12,
            Items =
            {
                previewSection,
                stopsSection,
                controlsSection
            },
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };

        var groupBox = new GroupBox
        {
            Text = "Gradient Editor",
            Padding = new Padding(15, 10),
            Content = mainLayout
        };

        Content = groupBox;
    }

    private void OnGradientClicked(object sender, GradientClickedEventArgs e)
    {
        // Sampling the current gradient at the click position gives the new stop the color already
        // shown there. A click at t = 0.3 therefore adds a stop without changing the look.
        var creatingColor = _gradient.GetInterpolatedColor(e.Position);
        _gradient.AddStop(creatingColor, e.Position);
        
        // Update all controls
        UpdateStopControls();
        _previewControl.UpdateGradient(_gradient);
        OnGradientChanged();
    }


    private Control CreatePreviewSection()
    {
        _previewControl = new GradientPreviewControl();
        _previewControl.HandleMoved += OnHandleMoved;
        _previewControl.HandleSelected += OnHandleSelected;
        // The preview only knows handle indices, so the index is mapped to the matching stop row
        // and passed as sender. OnDeleteStop then reads that row's Index.
        _previewControl.HandleRemoved += (s, e) => OnDeleteStop(_stopControls[e.Index], e);
        _previewControl.GradientClicked += OnGradientClicked;

        return new GroupBox
        {
            Content = new StackLayout
            {
                Orientation = Orientation.Vertical,
                Spacing = 0,
                Items =
                {
                    new TableLayout { Rows = { new TableRow(new Label { Text = "Preview", VerticalAlignment = VerticalAlignment.Center }) } },
                    new Panel { Content = _previewControl }
                },
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            },
            Padding = new Padding(15, 10)
        };
    }

    private Control CreateControlsSection()
    {
        // Buttons row
        _angleInput = new NumericStepper
        {
            MinValue = 0,
            MaxValue = 360,
            Value = 90,
            DecimalPlaces = 0,
            Increment = 1
        };

        var addStopButton = new Button
        {
            Text = "+ Add Color Stop",
            Size = new Size(130, 35)
        };
        addStopButton.Click += OnAddStop;

        var reverseColorButton = new Button
        {
            Text = "+ Reverse Color",
            Size = new Size(130, 35)
        };
        reverseColorButton.Click += OnReverseColor;

        var randomButton = new Button
        {
            Text = "Random",
            Size = new Size(100, 35)
        };
        randomButton.Click += OnRandomGradient;

        _isLinearCheckbox = new CheckBox
        {
            Text = "Linear Gradient",
            Checked = _gradient.LinearInterpolation,
            Size = new Size(130, 35)
        };
        _isLinearCheckbox.CheckedChanged += (s, e) =>
        {
            // Checked is a nullable bool. An indeterminate (null) state is treated as linear.
            _gradient.LinearInterpolation = _isLinearCheckbox.Checked ?? true;
            // Update preview and notify changes
            _previewControl.UpdateGradient(_gradient);
            OnGradientChanged();
        };

        var buttonsRow = new TableLayout
        {
            Spacing = new Size(15, 10),
            Rows = { new TableRow(new TableCell[] { addStopButton, reverseColorButton, randomButton, _isLinearCheckbox }) }
        };

        var buttonsGroup = new GroupBox
        {
            Text = "Gradient Settings",
            Content = buttonsRow,
            Padding = new Padding(15, 10)
        };

        return buttonsGroup;
    }

    private Control CreateStopsSection()
    {
        _stopsContainer = new StackLayout
        {
            Orientation = Orientation.Vertical,
            Spacing = 8,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };

        // The width of -1 leaves the width to the layout, and the height is fixed at 250 so a long
        // list of stops scrolls instead of growing the editor.
        var scrollable = new Scrollable
        {
            Content = _stopsContainer,
            Border = BorderType.Line,
            Padding = new Padding(0),
            Size = new Size(-1, 250)
        };

        return new StackLayout
        {
            Orientation = Orientation.Vertical,
            Spacing = 0,
            Items =
            {
                scrollable
            },
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
    }

    private void RefreshUI()
    {
        // Ensure we have at least 2 stops
        if (_gradient.Colors.Count == 0)
        {
            _gradient.AddStop(new ColorData { R = 255, G = 92, B = 92, A = 255 }, 0);
        }

        if (_gradient.Colors.Count == 1)
        {
            _gradient.AddStop(new ColorData { R = 54, G = 209, B = 220, A = 255 }, 1.0);
        }

        UpdateStopControls();

        _previewControl.UpdateGradient(_gradient);
        if (_isLinearCheckbox != null)
        {
            // Keeps the checkbox in step when a gradient is assigned through the Gradient setter.
            _isLinearCheckbox.Checked = _gradient.LinearInterpolation;
        }
    }

    private void UpdateStopControls()
    {
        _stopsContainer.Items.Clear();
        _stopControls.Clear();

        for (int i = 0; i < _gradient.Colors.Count; i++)
        {
            // Falls back to an even spread when GradientParams is shorter than Colors. For 3
            // colors and 2 params, stop 2 gets 2 / (3 - 1) = 1.0.
            var position = i < _gradient.GradientParams.Count ? _gradient.GradientParams[i] : (double)i / (_gradient.Colors.Count - 1);
            var stopControl = new GradientStopControl(i, _gradient.Colors[i], position);

            stopControl.ColorChanged += OnStopChanged;
            stopControl.PositionChanged += OnStopChanged;
            stopControl.DeleteRequested += OnDeleteStop;

            _stopControls.Add(stopControl);
            _stopsContainer.Items.Add(stopControl);
        }
    }

    private void OnAddStop(object sender, EventArgs e)
    {
        var newColor = new ColorData { R = 128, G = 128, B = 128, A = 255 };
        // Places the new stop midway between the extreme positions. Params {0.2, 0.9} give 0.55,
        // and with no params it uses 0.5.
        var newPosition = _gradient.GradientParams.Count > 0 ? 
        (_gradient.GradientParams.Min() + _gradient.GradientParams.Max()) / 2.0 : 0.5;

        _gradient.AddStop(newColor, newPosition);
        UpdateStopControls();
        _previewControl.UpdateGradient(_gradient);
        OnGradientChanged();
    }
    private void OnReverseColor(object? sender, EventArgs e)
    {
        _gradient.ReverseGradient();
        UpdateStopControls();
        _previewControl.UpdateGradient(_gradient);
        OnGradientChanged();
    }

    private void OnDeleteStop(object sender, EventArgs e)
    {
        if (sender is GradientStopControl stopControl)
        {
            // Removes by the row's stored Index, which is valid because rows are rebuilt after
            // every change in stop count.
            _gradient.RemoveStopAt(stopControl.Index);
            UpdateStopControls();
            _previewControl.UpdateGradient(_gradient);
            OnGradientChanged();
        }
    }

    private void OnRandomGradient(object sender, EventArgs e)
    {
        // Random color presets
        var random = new Random();
        var colorPresets = new[]
        {
            new ColorData { R = 255, G = 92, B = 92, A = 255 },   // Red
            new ColorData { R = 54, G = 209, B = 220, A = 255 },  // Cyan
            new ColorData { R = 255, G = 206, B = 84, A = 255 },  // Yellow
            new ColorData { R = 108, G = 92, B = 231, A = 255 },  // Purple
            new ColorData { R = 255, G = 154, B = 158, A = 255 }, // Pink
            new ColorData { R = 76, G = 201, B = 240, A = 255 }   // Blue
        };

        // Next(2, 5) returns 2, 3 or 4 stops. The same preset may be picked more than once.
        var randomStopsCount = random.Next(2, 5);
        _gradient.Colors.Clear();
        _gradient.GradientParams.Clear();

        for (int i = 0; i < randomStopsCount; i++)
        {
            var presetColor = colorPresets[random.Next(colorPresets.Length)];
            // Spreads the stops evenly from 0 to 1. With 3 stops the positions are 0, 0.5 and 1.
            // At least 2 stops are produced, so the divisor is never zero.
            var position = (double)i / (randomStopsCount - 1);

            _gradient.AddStop(presetColor, position);
        }

        UpdateStopControls();
        _previewControl.UpdateGradient(_gradient);
        OnGradientChanged();
    }

    private void OnStopChanged(object sender, EventArgs e)
    {
        if (sender is GradientStopControl stopControl)
        {
            // Only the preview is refreshed here. The rows are left in place, so the row that
            // raised the event keeps its state.
            _gradient.UpdateStop(stopControl.Index, stopControl.Color, stopControl.Position);
            _previewControl.UpdateGradient(_gradient);
            OnGradientChanged();
        }
    }

    private void OnHandleMoved(object? sender, HandleMovedEventArgs e)
    {
        // Update corresponding gradient parameter
        if (e.Index < _gradient.GradientParams.Count)
        {
            // Writes the position straight into GradientParams without calling UpdateGradient. The
            // preview already moved its own handle, and its handle list stays as it is until the
            // mouse is released.
            _gradient.GradientParams[e.Index] = e.Position;

            // Update stop control display
            if (e.Index < _stopControls.Count)
            {
                _stopControls[e.Index].UpdatePositionSilently(e.Position); // Silent update to avoid recursion
            }

            OnGradientChanged();
        }
    }

    private void OnHandleSelected(object? sender, HandleSelectedEventArgs e)
    {
        // Highlight corresponding stop control
        for (int i = 0; i < _stopControls.Count; i++)
        {
            // Selects exactly one row, the one whose index matches the handle, and clears the
            // rest.
            _stopControls[i].SetSelected(i == e.Index);
        }
    }

    private void OnGradientChanged()
    {
        GradientChanged?.Invoke(this, EventArgs.Empty);
    }
}

public class GradientPreviewControl : Eto.Forms.Drawable
{
    private ColorGradient _gradient;
    /// <summary>
    /// Last pointer position from mouse down or move. OnPaint uses it for the hover guide line.
    /// </summary>
    private Eto.Drawing.PointF _mousePosition;

    private const float PAD = 8f;          // 外边距
    private const float TRACK_HEIGHT = 40f; // 渐变条高度
    private const float HANDLE_DIAM = 12f;  // 把手直径
    private const float ROW_GAP = 6f;       // 渐变条和把手行间距

    public event EventHandler<HandleMovedEventArgs> HandleMoved;
    public event EventHandler<HandleSelectedEventArgs> HandleSelected;
    public event EventHandler<HandleSelectedEventArgs> HandleRemoved;
    public event EventHandler<GradientClickedEventArgs> GradientClicked;
    public event EventHandler HandleReleased; // 拖拽结束后上抛给父控件

    private readonly List<Handle> _handles = new();
    /// <summary>
    /// Index into _handles, or -1 for none. _selectedHandle drives the fill color and keyboard
    /// actions, _draggingHandle marks an active drag, and _hoveredHandle drives the border
    /// highlight and the guide line.
    /// </summary>
    private int _selectedHandle = -1;
    private int _draggingHandle = -1;
    private int _hoveredHandle = -1;

    public GradientPreviewControl()
    {
        // Focus is requested on mouse down, so arrow and delete keys reach OnKeyDown for the
        // selected handle.
        CanFocus = true; // 让控件能响应键盘
        Size = new Size(340, 82);
        BackgroundColor = Eto.Drawing.Colors.Transparent;
        KeyDown += OnKeyDown;
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
    }

    public void UpdateGradient(ColorGradient gradient)
    {
        _gradient = gradient;
        // 拖拽中不重建把手，避免“抢走置顶”的选中状态
        if (_draggingHandle == -1)
            RebuildHandles();
        Invalidate();
    }

    private float Scale(float v) => v * 1f;

    private RectangleF TrackRect
    {
        get
        {
            var pad = Scale(PAD);
            var trackHeight = Scale(TRACK_HEIGHT);
            // With the default 340-pixel width the track spans x 8 to 332 (width 324) and y 8 to
            // 48.
            return new RectangleF(pad, pad, Width - 2 * pad, trackHeight);
        }
    }
    private RectangleF HandleRowRect
    {
        get
        {
            var rowGap = Scale(ROW_GAP);
            var handleDiam = Scale(HANDLE_DIAM);
            // Lies ROW_GAP below the track. With the defaults this is y 54 to 66, so handle
            // centers sit at y 60.
            return new RectangleF(TrackRect.Left, TrackRect.Bottom + rowGap, TrackRect.Width, handleDiam);
        }
    }
    private float TToX(double t)
    {
        // Clamps t to [0, 1] and maps it linearly onto the track. With the default width, t = 0.5
        // gives 8 + 0.5 * 324 = 170.
        t = Math.Max(0, Math.Min(1, t));
        var r = TrackRect;
        return (float)(r.Left + t * r.Width);
    }
    private double XToT(float x)
    {
        var r = TrackRect;
        // Returns 0 when the control is too narrow to have a track, which avoids dividing by zero.
        // Otherwise this is the inverse of TToX, clamped to [0, 1].
        if (r.Width <= 0) return 0;
        return Math.Max(0, Math.Min(1, (x - r.Left) / r.Width));
    }

    // ==================== 把手管理 ====================
    private void RebuildHandles()
    {
        _handles.Clear();
        if (_gradient?.GradientParams == null) return;

        var handleRowRect = HandleRowRect; // 避免频繁访问属性
        var y = handleRowRect.Top + handleRowRect.Height / 2f;
        var handleDiam = Scale(HANDLE_DIAM);
        var r = handleDiam / 2f;
        for (int i = 0; i < _gradient.GradientParams.Count; i++)
        {
            var t = _gradient.GradientParams[i];
            var x = TToX(t);
            // Each handle stores its stop index, its t value, its center and its radius (6 with
            // the defaults).
            _handles.Add(new Handle(i, t, new PointF(x, y), r));
        }
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        // Handle centers depend on the track width, so a resize rebuilds them.
        RebuildHandles();
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        e.Graphics.AntiAlias = true;

        // 背板棋盘格
        DrawCheckerboard(e.Graphics, TrackRect, Scale(6));

        // 多段渐变条
        if (_gradient != null)
        {
            var r = TrackRect;
            _gradient.FillEtoMultiStopGradient(e.Graphics, r);
            // 细边
            using var pen = new Pen(Eto.Drawing.Colors.Black, 1);
            var border = r;
            // Shrinking by half a pixel keeps the 1-pixel stroke, which is centered on the
            // outline, inside the track.
            border.Inflate(-0.5f, -0.5f);
            e.Graphics.DrawRectangle(pen, border);
        }

        // 把手
        DrawHandles(e.Graphics);

        
            // 悬浮指示线
            if (_hoveredHandle == -1 && TrackRect.Contains(_mousePosition))
            {
                using var pen = new Pen(Eto.Drawing.Colors.DeepSkyBlue, 1);
                pen.DashStyle = DashStyles.Dash;

                var clampedX = _mousePosition.X+0.5f;
                e.Graphics.DrawLine(pen, clampedX, TrackRect.Top, clampedX, TrackRect.Bottom);
            }
        
    }

    private void DrawCheckerboard(Graphics g, RectangleF rect, float cell)
    {
        using var light = new SolidBrush(new Eto.Drawing.Color(0.85f, 0.85f, 0.85f, 1f));
        using var dark = new SolidBrush(new Eto.Drawing.Color(0.75f, 0.75f, 0.75f, 1f));
        g.FillRectangle(light, rect);

        float y = rect.Top;
        int row = 0;
        while (y < rect.Bottom - 0.0001f)
        {
            // Edge cells are cut to the space left. A 324 by 40 track with 6-pixel cells gets 54
            // columns and 7 rows, the last row 4 pixels high. The small epsilon stops float
            // rounding from adding a zero-width sliver.
            float h = MathF.Min(cell, rect.Bottom - y);
            float x = rect.Left;
            int col = 0;
            while (x < rect.Right - 0.0001f)
            {
                float w = MathF.Min(cell, rect.Right - x);
                // Starts from a light fill and paints only the odd cells dark, where row + col is
                // odd, to make the checker pattern.
                if (((row + col) & 1) == 1)
                    g.FillRectangle(dark, new RectangleF(x, y, w, h));
                x += cell; col++;
            }
            y += cell; row++;
        }
    }

    private void DrawHandles(Graphics g)
    {
        for (int i = 0; i < _handles.Count; i++)
        {
            var h = _handles[i];
            // 同步最新 X（窗口调整或参数变化后）
            var x = TToX(h.T);
            var handleRowRect = HandleRowRect; // 避免频繁访问属性
            var y = handleRowRect.Top + handleRowRect.Height / 2;
            h.Center = new PointF(x, y);
            // Handle is a value type, so the new center has to be written back into the list.
            // HitTestHandle uses these centers from the last paint.
            _handles[i] = h;

            // 外圈阴影（淡灰/黑色半透明）
            using var shadow = new SolidBrush(new Eto.Drawing.Color(0f, 0f, 0f, 0.25f));
            // The shadow is offset 1 pixel right and 2 pixels down from the handle.
            var s = new RectangleF(x - h.R + 1, y - h.R + 2, h.R * 2, h.R * 2);
            g.FillEllipse(shadow, s);

            bool selected = (i == _selectedHandle);
            bool hovered = (i == _hoveredHandle);
            var fill = selected ? Eto.Drawing.Colors.Crimson : new Eto.Drawing.Color(1f, 1f, 1f, 0.85f);
            var border = hovered ? Eto.Drawing.Colors.DeepSkyBlue : Eto.Drawing.Colors.Black;

            using var fb = new SolidBrush(fill);
            using var bp = new Pen(border, hovered ? 2 : 1);

            var rect = new RectangleF(x - h.R, y - h.R, h.R * 2, h.R * 2);
            g.FillEllipse(fb, rect);
            g.DrawEllipse(bp, rect);
        }
    }

    // ==================== 鼠标交互 ====================
    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        Focus();

        _mousePosition = e.Location;

        // Handles are tested before the track. Their enlarged hit circle reaches y 48 with the
        // defaults, so it overlaps the track edge.
        int hit = HitTestHandle(e.Location);
        if (hit >= 0)
        {
            _selectedHandle = hit;
            _draggingHandle = hit;
            HandleSelected?.Invoke(this, new HandleSelectedEventArgs(hit));
            Invalidate();
            return;
        }

        if (TrackRect.Contains(e.Location))
        {
            // 在预览条上点击，通知实际创建控制柄
            var position = XToT(e.Location.X);
            GradientClicked?.Invoke(this, new GradientClickedEventArgs(position));

            // A click on the track clears the selection. Clicks outside both the handles and the
            // track change nothing.
            _selectedHandle = -1;
            Invalidate();
            return;
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        _mousePosition = e.Location;
        var oldHovered = _hoveredHandle;
        _hoveredHandle = HitTestHandle(e.Location);

        Cursor = _hoveredHandle >= 0 ? Eto.Forms.Cursors.Pointer : (TrackRect.Contains(e.Location) ? Eto.Forms.Cursors.Crosshair : Eto.Forms.Cursors.Default);

        if (_draggingHandle >= 0)
        {
            // XToT already clamps to [0, 1]. The local handle moves at once, and HandleMoved fires
            // on every mouse move while dragging.
            var t = XToT(e.Location.X);
            if (_draggingHandle == 0) t = Math.Max(0, t);
            if (_draggingHandle == _handles.Count - 1) t = Math.Min(1, t);

            _handles[_draggingHandle] = _handles[_draggingHandle] with { T = t };
            HandleMoved?.Invoke(this, new HandleMovedEventArgs(_draggingHandle, t));
            Invalidate();
        }

        if (oldHovered != _hoveredHandle) Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        _draggingHandle = -1;

        // 拉平所有把手的位置（如果有必要）
        RebuildHandles();

        HandleReleased?.Invoke(this, EventArgs.Empty);
    }

    // ==================== 键盘交互 ====================

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Ignores keys when there is no valid selection, including when the handle list has shrunk
        // after a rebuild.
        if (_selectedHandle < 0 || _selectedHandle >= _handles.Count) return;

        // Each arrow press moves the handle by 0.005, half a percent of the track.
        const double STEP = 0.005;
        bool changed = false;
        if (e.Key == Keys.Left) { NudgeSelected(-STEP); changed = true; }
        else if (e.Key == Keys.Right) { NudgeSelected(+STEP); changed = true; }
        else if (e.Key == Keys.Delete || e.Key == Keys.Backspace)
        {
            RemoveSelectedHandle();
            changed = true;
        }

        if (changed)
        {
            e.Handled = true;
            Invalidate();
        }
    }

    private void NudgeSelected(double delta)
    {
        if (_selectedHandle < 0) return;
        var h = _handles[_selectedHandle];
        // Keeps t in [0, 1] before the new value is reported to the editor.
        var t = Math.Max(0, Math.Min(1, h.T + delta));
        if (_selectedHandle == 0) t = Math.Max(0, t);
        if (_selectedHandle == _handles.Count - 1) t = Math.Min(1, t);
        _handles[_selectedHandle] = h with { T = t };
        HandleMoved?.Invoke(this, new HandleMovedEventArgs(_selectedHandle, t));
    }
    private void RemoveSelectedHandle()
    {
        // The first and last handles cannot be removed this way, so two handles at the ends always
        // remain. For example, with 4 handles only index 1 or 2 is removed.
        if (_selectedHandle <= 0 || _selectedHandle >= _handles.Count - 1) return;
        HandleRemoved?.Invoke(this, new HandleSelectedEventArgs(_selectedHandle));
        _selectedHandle = -1;
        Invalidate();
    }

    // ==================== 命中测试 ====================

    private int HitTestHandle(PointF p)
    {
        for (int i = 0; i < _handles.Count; i++)
        {
            var h = _handles[i];
            // The hit circle is 6 pixels larger than the drawn handle, so with the default radius
            // of 6 it is 12. When handles overlap, the lowest index wins.
            var rr = h.R + 6;
            float dx = p.X - h.Center.X;
            float dy = p.Y - h.Center.Y;
            if (dx * dx + dy * dy <= rr * rr) return i;
        }
        return -1;
    }

    /// <summary>
    /// A value record that holds one handle's stop index, its t position, the center from the last
    /// paint or rebuild, and its radius.
    /// </summary>
    private record struct Handle(int Index, double T, PointF Center, float R);
}

public class HandleMovedEventArgs : EventArgs
{
    /// <summary>
    /// The handle's index, which is also the stop's index in GradientParams and in the editor's
    /// rows.
    /// </summary>
    public int Index { get; }
    /// <summary>
    /// The new t position, already clamped to [0, 1].
    /// </summary>
    public double Position { get; }

    public HandleMovedEventArgs(int index, double position)
    {
        Index = index;
        Position = position;
    }
}

/// <summary>
/// Used both for selection and for removal, and carries only the stop index.
/// </summary>
public class HandleSelectedEventArgs : EventArgs
{
    public int Index { get; }

    public HandleSelectedEventArgs(int index)
    {
        Index = index;
    }
}

public class GradientClickedEventArgs : EventArgs
{
    /// <summary>
    /// The click position along the track as t in [0, 1], computed by XToT.
    /// </summary>
    public double Position { get; }

    public GradientClickedEventArgs(double position)
    {
        Position = position;
    }
}
