using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Globalization;

namespace AppearanceElementsApp.UI.User_Controls.Shared.ImageOverlays
{
    /// <summary>
    /// How long a device takes to acquire.
    /// Text in milliseconds below one second, the same value in seconds once reaching it.
    /// </summary>
    [TemplatePart(Name = SliderPart, Type = typeof(Slider))]
    [TemplatePart(Name = ValuePart, Type = typeof(TextBox))]
    public class ExposurePanel : Control
    {
        /// <summary>
        /// These names must match the parts in the control's template. A part that is missing or of
        /// another type stays null and is left unwired.
        /// </summary>
        private const string SliderPart = "PART_Slider";
        private const string ValuePart = "PART_Value";

        /// <summary>The entry box reads milliseconds; the properties below store microseconds.</summary>
        private const double PerMillisecond = 1000.0;

        /// <summary>
        /// The bounds a panel uses until a device's own are set.
        /// </summary>
        private const int DefaultMinimumMicroseconds = 28;
        private const int DefaultStepMicroseconds = 16;

        /// <summary>No more than one message per this interval reaches the device while the thumb is dragged.</summary>
        private static readonly TimeSpan SendInterval = TimeSpan.FromMilliseconds(200);

        private Slider? _slider;
        private TextBox? _value;
        private DispatcherTimer? _throttle;
        private int? _pending;

        /// <summary>Stops the drag from writing the value back and sending it a second time.</summary>
        private bool _updating;

        /// <summary>
        /// Defaults to 1000 µs, which is 1 ms. It binds two-way by default, so values the panel
        /// commits reach the host's source without setting Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty IntegrationMicrosecondsProperty = DependencyProperty.Register(
            nameof(IntegrationMicroseconds), typeof(int), typeof(ExposurePanel),
            new FrameworkPropertyMetadata(
                1000,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnIntegrationChanged));

        public static readonly DependencyProperty IsAutoRunningProperty = DependencyProperty.Register(
            nameof(IsAutoRunning), typeof(bool), typeof(ExposurePanel), new PropertyMetadata(false));

        public static readonly DependencyProperty AutoCommandProperty = DependencyProperty.Register(
            nameof(AutoCommand), typeof(ICommand), typeof(ExposurePanel),
            new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(string), typeof(ExposurePanel), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty MinimumMicrosecondsProperty = DependencyProperty.Register(
            nameof(MinimumMicroseconds), typeof(int), typeof(ExposurePanel), new PropertyMetadata(DefaultMinimumMicroseconds, OnRangeChanged));

        public static readonly DependencyProperty MaximumMicrosecondsProperty = DependencyProperty.Register(
            nameof(MaximumMicroseconds), typeof(int), typeof(ExposurePanel), new PropertyMetadata(999_000, OnRangeChanged));

        /// <summary>
        /// This has no change callback. A new step leaves the shown time as it is and only applies
        /// to the next value snapped.
        /// </summary>
        public static readonly DependencyProperty StepMicrosecondsProperty = DependencyProperty.Register(
            nameof(StepMicroseconds), typeof(int), typeof(ExposurePanel), new PropertyMetadata(DefaultStepMicroseconds));

        static ExposurePanel() =>
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExposurePanel), new FrameworkPropertyMetadata(typeof(ExposurePanel)));

        /// <summary>How long the device takes to acquire, in microseconds.</summary>
        public int IntegrationMicroseconds
        {
            get => (int)GetValue(IntegrationMicrosecondsProperty);
            set => SetValue(IntegrationMicrosecondsProperty, value);
        }

        /// <summary>Whether the device is free-running.</summary>
        public bool IsAutoRunning
        {
            get => (bool)GetValue(IsAutoRunningProperty);
            set => SetValue(IsAutoRunningProperty, value);
        }

        /// <summary>The command the auto button calls.</summary>
        public ICommand AutoCommand
        {
            get => (ICommand)GetValue(AutoCommandProperty);
            set => SetValue(AutoCommandProperty, value);
        }

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>The lowest integration time the device accepts. Defaults to 28.</summary>
        public int MinimumMicroseconds
        {
            get => (int)GetValue(MinimumMicrosecondsProperty);
            set => SetValue(MinimumMicrosecondsProperty, value);
        }

        /// <summary>The longest integration time the device accepts. Defaults to 999000.</summary>
        public int MaximumMicroseconds
        {
            get => (int)GetValue(MaximumMicrosecondsProperty);
            set => SetValue(MaximumMicrosecondsProperty, value);
        }

        /// <summary>The interval the device accepts times on. Defaults to 16.</summary>
        public int StepMicroseconds
        {
            get => (int)GetValue(StepMicrosecondsProperty);
            set => SetValue(StepMicrosecondsProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Unhook the parts of any earlier template first. Otherwise they stay wired, and a
            // reapplied template would get each handler twice.
            if (_slider is not null)
            {
                _slider.ValueChanged -= OnSliderMoved;
            }

            if (_value is not null)
            {
                _value.KeyDown -= OnValueKeyDown;
                _value.LostFocus -= OnValueCommitted;
            }

            _slider = GetTemplateChild(SliderPart) as Slider;
            _value = GetTemplateChild(ValuePart) as TextBox;

            if (_slider is not null)
            {
                // The slider only ever holds a position from 0 to 1. ToPosition and ToMicroseconds
                // carry the logarithmic mapping to and from microseconds.
                _slider.Minimum = 0;
                _slider.Maximum = 1;
                _slider.ValueChanged += OnSliderMoved;
            }

            if (_value is not null)
            {
                _value.KeyDown += OnValueKeyDown;
                _value.LostFocus += OnValueCommitted;
            }

            // After a template is applied the earlier parts are gone, so every part is
            // filled from the property it should reflect.
            Show(IntegrationMicroseconds);
        }

        private static void OnIntegrationChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            // While the panel commits a value itself, the slider and box are not redrawn, so a
            // snapped value does not pull the thumb from under the drag.
            if (element is ExposurePanel panel && !panel._updating && args.NewValue is int microseconds)
            {
                panel.Show(microseconds);
            }
        }

        private static void OnRangeChanged(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            if (element is ExposurePanel panel)
            {
                panel.Show(panel.IntegrationMicroseconds);
            }
        }

        /// <summary>Brings the slider and the entry box in line with the integration time.</summary>
        private void Show(int microseconds)
        {
            // This is set while the parts are written, so the ValueChanged this write raises is
            // not taken as a user move and sent back.
            _updating = true;
            try
            {
                if (_slider is not null)
                {
                    _slider.Value = ToPosition(microseconds);
                }

                WriteValueBox(microseconds);
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>
        /// The entry box is rewritten whenever the value changes, unless it is the one
        /// holding focus: writing over a field the user is typing into would lose it.
        /// </summary>
        private void WriteValueBox(int microseconds, bool force = false)
        {
            if (_value is not null && (force || !_value.IsKeyboardFocusWithin))
            {
                _value.Text = FormatMilliseconds(microseconds);
                _value.CaretIndex = _value.Text.Length;
            }
        }

        /// <summary>Tracks the thumb while it is dragged, rather than only when it is let go.</summary>
        private void OnSliderMoved(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            if (_updating)
            {
                return;
            }

            int microseconds = ToMicroseconds(args.NewValue);

            WriteValueBox(microseconds);
            Send(microseconds);
        }

        private void OnValueKeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Enter)
            {
                OnValueCommitted(sender, args);
            }
        }

        /// <summary>
        /// Reads the entered time and sends it at once. A slider drag is sent piecewise,
        /// but a figure the user has typed is a deliberate choice, not one step of a
        /// sweep, so it goes out whole and snapped to the interval the device accepts.
        /// </summary>
        private void OnValueCommitted(object sender, RoutedEventArgs args)
        {
            if (_value is null)
            {
                return;
            }

            // Parsed with the current culture, the same one FormatMilliseconds writes with, so a
            // shown value can be committed unchanged.
            if (double.TryParse(_value.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double ms))
            {
                // With the defaults, 1.5 gives 1500. 0.1 gives 100, then (100 - 28) / 16 = 4.5,
                // which rounds to even 4, giving 92.
                int microseconds = Snap(ms * PerMillisecond);
                // Drops any drag value the throttle still holds, which would otherwise overwrite
                // the typed one at the next tick.
                Stop();
                SetCurrentValue(IntegrationMicrosecondsProperty, microseconds);
                // This runs even though the change callback redraws too, because no callback fires
                // when the snapped value equals the current one. The box has focus, so it is
                // written with force.
                Show(microseconds);
                WriteValueBox(microseconds, force: true);
            }
            else
            {
                // Unparsable text is replaced with the last accepted value, and nothing is sent.
                Show(IntegrationMicroseconds);
                WriteValueBox(IntegrationMicroseconds, force: true);
            }
        }

        /// <summary>
        /// Sends at most one value per interval; the last one held back meanwhile is sent
        /// when the interval ends, so the final position is never lost.
        /// </summary>
        private void Send(int microseconds)
        {
            var throttle = _throttle;
            // Within an interval only the latest value is kept.
            if (throttle is not null && throttle.IsEnabled)
            {
                _pending = microseconds;
                return;
            }

            // The first value of a drag goes out at once, and the timer then opens the interval.
            Commit(microseconds);

            _throttle ??= new DispatcherTimer(DispatcherPriority.Input, Dispatcher) { Interval = SendInterval };
            // Removed before being added, so restarting the timer never attaches the handler
            // twice.
            _throttle.Tick -= OnThrottleTick;
            _throttle.Tick += OnThrottleTick;
            _throttle.Start();
        }

        private void OnThrottleTick(object? sender, EventArgs args)
        {
            // A held value is sent and the timer keeps running. A tick with nothing held stops it,
            // so the next move is sent at once.
            if (_pending is int microseconds)
            {
                _pending = null;
                Commit(microseconds);
            }
            else
            {
                Stop();
            }
        }

        private void Stop()
        {
            _pending = null;
            _throttle?.Stop();
        }

        private void Commit(int microseconds)
        {
            _updating = true;
            try
            {
                SetCurrentValue(IntegrationMicrosecondsProperty, microseconds);
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>Sub-millisecond times keep their precision instead of rounding to zero.</summary>
        private static string FormatMilliseconds(int microseconds)
        {
            double ms = microseconds / PerMillisecond;
            // Fewer decimals as the value grows: 28 µs shows as 0.028, 1500 as 1.5, 12345 as 12.3
            // and 150000 as 150.
            string format = ms >= 100 ? "0" : ms >= 10 ? "0.#" : ms >= 1 ? "0.##" : "0.###";
            return ms.ToString(format, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Maps a time onto the slider's range from 0 to 1 on a logarithmic scale running
        /// from the minimum up to the maximum, or to twice the minimum when that is larger.
        /// </summary>
        private double ToPosition(int microseconds)
        {
            double floor = Floor();
            // Times below the floor sit at 0. With the defaults, ln(999000 / 28) ≈ 10.48, so 1000
            // µs maps to ln(1000 / 28) / 10.48 ≈ 0.34.
            return Math.Clamp(Math.Log(Math.Max(microseconds, floor) / floor) / Span(floor), 0.0, 1.0);
        }

        private int ToMicroseconds(double position)
        {
            double floor = Floor();
            // Position 0.5 with the defaults gives 28 · √(999000 / 28) ≈ 5289, which snaps to
            // 5292.
            return Snap(floor * Math.Pow(Ceiling(floor) / floor, Math.Clamp(position, 0.0, 1.0)));
        }

        /// <summary>Rounds a time onto an interval the device accepts, within its bounds.</summary>
        private int Snap(double microseconds)
        {
            int minimum = MinimumMicroseconds;
            // Math.Clamp throws when its minimum exceeds its maximum, so a maximum set below the
            // minimum is raised to it.
            int maximum = Math.Max(MaximumMicroseconds, minimum);
            // A step of zero or less would divide by zero below.
            int step = Math.Max(StepMicroseconds, 1);

            // Steps count from the minimum, so every result is minimum + k · step.
            double snapped = Math.Round((Math.Clamp(microseconds, minimum, maximum) - minimum) / step);
            // Rounding can pass the maximum when the range is not a whole number of steps. With
            // the defaults, (999000 - 28) / 16 = 62435.75 rounds to 62436, giving 999004, which is
            // capped to 999000.
            return (int)Math.Min(minimum + snapped * step, maximum);
        }

        /// <summary>
        /// At least 1, so the mapping never divides by zero or takes the logarithm of zero.
        /// </summary>
        private double Floor() => Math.Max(MinimumMicroseconds, 1);

        /// <summary>
        /// At least twice the floor, so Span is never below ln 2 and ToPosition never divides by
        /// zero.
        /// </summary>
        private double Ceiling(double floor) => Math.Max(MaximumMicroseconds, floor * 2.0);

        private double Span(double floor) => Math.Log(Ceiling(floor) / floor);
    }
}
