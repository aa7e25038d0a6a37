/*
 * One editable row for a single gradient stop, with an index label, a color picker that allows
 * alpha, a percent stepper and a delete button. Color holds 0–255 channels and Position holds a
 * 0–1 fraction. The handlers convert picker and stepper input into these values and raise
 * ColorChanged, PositionChanged or DeleteRequested. Updates made from code set _suppressEvents, so
 * they raise no events.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using PigmentsCore.Domains.Colors;

public class GradientStopControl : Panel
{
    private ColorPicker _colorPicker;
    private NumericStepper _positionStepper;
    private Label _indexLabel;
    private Button _deleteButton;
    private bool _isSelected;
    /// <summary>
    /// Set while code writes to the picker or stepper, so their ValueChanged handlers return
    /// without overwriting Color or Position and without raising events.
    /// </summary>
    private bool _suppressEvents;

    public int Index { get; private set; }
    public ColorData Color { get; private set; }
    public double Position { get; private set; }

    public event EventHandler ColorChanged;
    public event EventHandler PositionChanged;
    public event EventHandler DeleteRequested;

    public GradientStopControl(int index, ColorData color, double position)
    {
        Index = index;
        Color = color;
        Position = position;

        InitializeComponent();
        UpdateControls();
    }

    public void UpdatePositionSilently(double position)
    {
        Position = position;
        _suppressEvents = true;
        // The stepper shows the fraction as a percent with one decimal, so 0.4567 shows as 45.7.
        _positionStepper.Value = Math.Round(Position * 100, 1);
        _suppressEvents = false;
    }

    public void SetSelected(bool selected)
    {
        _isSelected = selected;
        BackgroundColor = selected ? Colors.LightBlue : Parent.BackgroundColor;
    }

    private void InitializeComponent()
    {
        Padding = new Padding(8, 6);

        _indexLabel = new Label
        {
            Text = $"#{Index + 1}",
            TextAlignment = TextAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Font = new Font(SystemFont.Default, 9),
            ToolTip = "Stop index"
        };

        _colorPicker = new ColorPicker
        {
            AllowAlpha = true,
            ToolTip = "Color (supports alpha)"
        };
        _colorPicker.ValueChanged += OnColorChanged;

        _positionStepper = new NumericStepper
        {
            MinValue = 0,
            MaxValue = 100,
            DecimalPlaces = 1,
            Increment = 0.5,
            ToolTip = "Position (percent)"
        };
        _positionStepper.ValueChanged += OnPositionStepperChanged;

        var positionPanel = new StackLayout
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
            VerticalContentAlignment = VerticalAlignment.Center,
            Items =
            {
                _positionStepper,
                new Label { Text = "%", VerticalAlignment = VerticalAlignment.Center, Font = new Font(SystemFont.Default, 9) }
            }
        };

        _deleteButton = new Button
        {
            Text = "✕",
            ToolTip = "Delete stop",
            Width = 28
        };
        _deleteButton.Click += (s, e) => DeleteRequested?.Invoke(this, EventArgs.Empty);

        var layout = new DynamicLayout
        {
            Spacing = new Size(8, 4),
            Padding = Padding.Empty
        };
        layout.BeginHorizontal();
        layout.Add(_indexLabel, false);
        layout.Add(_colorPicker, true);
        layout.Add(new Label { Text = "Pos", Font = new Font(SystemFont.Default, 9), VerticalAlignment = VerticalAlignment.Center }, false);
        layout.Add(new Panel { Width = 16 }, false);
        layout.Add(positionPanel, true);
        layout.Add(_deleteButton, false);
        layout.EndHorizontal();
        Content = layout;

        MouseEnter += (_, __) =>
        {
            if (!_isSelected)
            {
                BackgroundColor = Colors.LightGrey;
            }
        };

        MouseLeave += (_, __) =>
        {
            if (!_isSelected)
            {
                BackgroundColor = Parent != null ? Parent.BackgroundColor : Colors.White;
            }
        };
    }

    private void UpdateControls()
    {
        _suppressEvents = true;

        _indexLabel.Text = $"#{Index + 1}";
        if (Color != null)
        {
            _colorPicker.Value = new Color(
                Color.R / 255f,
                Color.G / 255f,
                Color.B / 255f,
                Color.A / 255f);
        }

        _positionStepper.Value = Math.Round(Position * 100, 1);

        _suppressEvents = false;
    }

    private void OnColorChanged(object sender, EventArgs e)
    {
        if (_suppressEvents)
        {
            return;
        }

        var rgba = _colorPicker.Value;
        // Picker channels are 0–1 floats and are rounded back to 0–255. For example, 0.5 gives
        // 127.5, which rounds to even and becomes 128.
        Color = new ColorData
        {
            R = (int)Math.Round(rgba.R * 255),
            G = (int)Math.Round(rgba.G * 255),
            B = (int)Math.Round(rgba.B * 255),
            A = (int)Math.Round(rgba.A * 255)
        };

        ColorChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnPositionStepperChanged(object sender, EventArgs e)
    {
        if (_suppressEvents)
        {
            return;
        }

        Position = _positionStepper.Value / 100.0;
        PositionChanged?.Invoke(this, EventArgs.Empty);
    }
}
