/*
 * A WPF spin box that holds a double Value inside Minimum and Maximum, plus a multi-value
 * converter that formats a value with a format string and parses text back. Value can change
 * through the up and down buttons, through a held arrow key that repeats on a timer, or through
 * typed text that is committed when focus leaves. Every change passes through OnValueChanged,
 * which pulls it back into range. The timer ticks reuse the button handlers, so each step path
 * rounds and clamps the same way.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace AppearanceElementsApp.UI.User_Controls
{
	/// <summary>
	/// Interaction logic for NumericUpDownBox.xaml
	/// </summary>
	public partial class NumericUpDownBox : UserControl
	{
		/// <summary>
		/// Binds two-way by default, so a bound source also receives the value after it is clamped.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(NumericUpDownBox), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

		/// <summary>
		/// No change callback is registered here or on Maximum, so changing a bound does not
		/// re-clamp the current Value.
		/// </summary>
		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(NumericUpDownBox), new PropertyMetadata(0.0));

		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(NumericUpDownBox), new PropertyMetadata(1.0));

		public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(double), typeof(NumericUpDownBox), new PropertyMetadata(0.01));

		public static readonly DependencyProperty ValueFormatProperty = DependencyProperty.Register("ValueFormat", typeof(string), typeof(NumericUpDownBox), new PropertyMetadata("G"));
		/// <summary>
		/// Created on the first key press and ticks every 120 ms while an arrow key is held.
		/// </summary>
		private DispatcherTimer _keyRepeatTimer;
		/// <summary>
		/// Holds the arrow key being repeated, or null when none is held.
		/// </summary>
		private Key? _activeKey;
		public string ValueFormat
		{
			get { return (string)GetValue(ValueFormatProperty); }
			set { SetValue(ValueFormatProperty, value); }
		}
		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public double Minimum
		{
			get { return (double)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}

		public double Maximum
		{
			get { return (double)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		public double Step
		{
			get { return (double)GetValue(StepProperty); }
			set { SetValue(StepProperty, value); }
		}

		public NumericUpDownBox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clamping sets Value again, which re-enters this callback once with an in-range value
		/// that then passes through unchanged.
		/// </summary>
		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (NumericUpDownBox)d;
			var newValue = (double)e.NewValue;

			if (newValue < control.Minimum)
				control.Value = control.Minimum;
			else if (newValue > control.Maximum)
				control.Value = control.Maximum;
		}

		/// <summary>
		/// Rounds to two decimals so float error does not build up over steps, then caps at
		/// Maximum. For example, 0.99 + 0.01 with Maximum 1.0 gives 1.0.
		/// </summary>
		void Up_Click(object sender, RoutedEventArgs e)
		{
			if (Value < Maximum)
				Value = Math.Min(Maximum, Math.Round(Value + Step, 2));
		}

		void Down_Click(object sender, RoutedEventArgs e)
		{
			if (Value > Minimum)
				Value = Math.Max(Minimum, Math.Round(Value - Step, 2));
		}

		void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (_keyRepeatTimer == null)
			{
				_keyRepeatTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(120) };
				_keyRepeatTimer.Tick += KeyRepeatTimer_Tick;
			}

			// Auto-repeat key-downs from the system are skipped once _activeKey is set. The direct
			// tick call gives one step right away, before the first 120 ms interval.
			if ((e.Key == Key.Up || e.Key == Key.Down) && !_activeKey.HasValue)
			{
				_activeKey = e.Key;
				KeyRepeatTimer_Tick(sender, e);
				_keyRepeatTimer.Start();
				e.Handled = true;
			}
		}

		void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			// Only releasing the key that started the repeat stops it.
			if (_activeKey == e.Key)
			{
				_keyRepeatTimer?.Stop();
				_activeKey = null;
				e.Handled = true;
			}
		}

		void KeyRepeatTimer_Tick(object sender, EventArgs e)
		{
			if (_activeKey == Key.Up)
			{
				Up_Click(this, new RoutedEventArgs());
			}
			else if (_activeKey == Key.Down)
			{
				Down_Click(this, new RoutedEventArgs());
			}
		}

		/// <summary>
		/// Checks the text as it would read after the typed characters are inserted at the caret.
		/// The partial forms "-", "." and "-." are allowed so a number can be typed from its start.
		/// </summary>
		void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			string newText = tb.Text.Insert(tb.SelectionStart, e.Text);

			if (string.IsNullOrEmpty(newText) ||
				newText == "-" ||
				newText == "-." ||
				newText == "." ||
				double.TryParse(newText, out _))
			{
				e.Handled = false;
			}
			else
			{
				e.Handled = true;
			}
		}

		void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{

			// Parsed text is rounded, clamped and shown with two decimals. For example, "1.234"
			// with Maximum 1 becomes "1.00". Text that does not parse is replaced by the current
			// Value.
			if (double.TryParse(((TextBox)sender).Text, out double output))
			{
				output = Math.Max(Minimum, Math.Min(Maximum, Math.Round(output, 2)));
				Value = output;
				((TextBox)sender).Text = output.ToString("F2");
			}
			else
			{
				((TextBox)sender).Text = Value.ToString("F2");
			}
		}
	}

	public class NumericUpDownBoxValueFormatMultiConverter : IMultiValueConverter
	{
		/// <summary>
		/// Returns an empty string when fewer than two values are given or either one is null, and
		/// falls back to "G" when the format is not a string.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values.Length < 2 || values[0] == null || values[1] == null)
				return string.Empty;

			var value = values[0];
			var format = values[1] as string ?? "G";

			if (value is IFormattable f)
				return f.ToString(format, culture);

			return value.ToString() ?? string.Empty;
		}

		public object[] ConvertBack(
			object value,
			Type[] targetTypes,
			object parameter,
			System.Globalization.CultureInfo culture)
		{
			// Only convert back the double, ignore the format
			if (double.TryParse(value as string, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, culture, out double result))
				return new object[] { result, Binding.DoNothing };

			// If the text does not parse, neither source is updated.
			return new object[] { Binding.DoNothing, Binding.DoNothing };
		}
	}
}
