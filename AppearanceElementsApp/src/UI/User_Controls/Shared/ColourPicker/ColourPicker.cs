using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AppearanceElementsApp.UI.User_Controls.Shared.ColourPicker
{
    /// <summary>
    ///     An ARGB colour editor: a drop-down panel with a saturation/value
    ///     plane, a hue strip, an opacity strip, a hexadecimal field and a
    ///     row of swatches.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         The control is a <see cref="System.Windows.Controls.Control" />,
    ///         so sizing, margins, focus and the rest of the standard layout
    ///         contract come from the runtime rather than from bespoke plumbing.
    ///         Every interactive surface carries a template part name, which
    ///         keeps the control skinnable - a derived control with its own
    ///         visual tree binds to the same surface and inherits the drag
    ///         behaviour wholesale.
    ///     </para>
    ///     <para>
    ///         The presented colour is <see cref="SelectedColour" />. Internally
    ///         the chooser works in hue, saturation and value.
    ///         The hue is retained independently of the colour the
    ///         control reports - whenever saturation or value reach zero the
    ///         conversion from a solid colour has no answer for hue at all,
    ///         and discarding the retained value would make the strip snap
    ///         back to red for no discernible reason.
    ///     </para>
    ///     <para>
    ///         Writing a colour back in - from the swatch row, from the hex
    ///         box or from binding <see cref="SelectedColour" /> to something
    ///         else - recomputes the channels without disturbing that hue.
    ///     </para>
    /// </remarks>
    [TemplatePart(Name = HexPart, Type = typeof(TextBox))]
    [TemplatePart(Name = HueThumbPart, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = HuePart, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = AlphaThumbPart, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = AlphaPart, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = SaturationValueThumbPart, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = SaturationValuePart, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = PresetsPart, Type = typeof(ItemsControl))]
    public class ColourPicker : Control
    {
        /// <summary>
        ///     A sensible starting point for swatches: the extremes, the grey
        ///     scale and the primaries and secondaries.
        /// </summary>
        public static IReadOnlyList<Color> DefaultPresets { get; } = new List<Color>
        {
            Colors.White,
            Colors.Black,
            Colors.Gray,
            Colors.Crimson,
            Colors.Red,
            Colors.OrangeRed,
            Colors.Orange,
            Colors.Gold,
            Colors.Yellow,
            Colors.Lime,
            Colors.SeaGreen,
            Colors.Green,
            Colors.Cyan,
            Colors.DodgerBlue,
            Colors.Blue,
            Colors.DarkBlue,
            Colors.BlueViolet,
            Colors.Magenta,
            Colors.DeepPink,
            Colors.Brown
        };

        // Public so a derived control's template can bind `SelectedColour` /
        // `IsDropDownOpen` / `Presets` through `TemplatedParent` rather than
        // naming these constants.
        public static readonly DependencyProperty SelectedColourProperty =
            DependencyProperty.Register(
                nameof(SelectedColour),
                typeof(Color),
                typeof(ColourPicker),
                new FrameworkPropertyMetadata(
                    Colors.Red,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedColourChanged));

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register(
                nameof(IsDropDownOpen),
                typeof(bool),
                typeof(ColourPicker),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ShowAlphaProperty =
            DependencyProperty.Register(
                nameof(ShowAlpha),
                typeof(bool),
                typeof(ColourPicker),
                new PropertyMetadata(true));

        public static readonly DependencyProperty PresetsProperty =
            DependencyProperty.Register(
                nameof(Presets),
                typeof(IEnumerable<Color>),
                typeof(ColourPicker),
                new PropertyMetadata(DefaultPresets));

        /// <summary>
        /// Read-only from outside: only Refresh writes the brushes, through the private keys.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedBrushPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(SelectedBrush),
                typeof(Brush),
                typeof(ColourPicker),
                new PropertyMetadata(Brushes.Red));

        public static readonly DependencyProperty SelectedBrushProperty =
            SelectedBrushPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey HueBrushPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(HueBrush),
                typeof(Brush),
                typeof(ColourPicker),
                new PropertyMetadata(Brushes.Red));

        public static readonly DependencyProperty HueBrushProperty =
            HueBrushPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey OpaqueBrushPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(OpaqueBrush),
                typeof(Brush),
                typeof(ColourPicker),
                new PropertyMetadata(Brushes.Red));

        public static readonly DependencyProperty OpaqueBrushProperty =
            OpaqueBrushPropertyKey.DependencyProperty;

        private const string TogglePart = "PART_Toggle";
        private const string SaturationValuePart = "PART_SaturationValue";
        private const string SaturationValueThumbPart = "PART_SaturationValueThumb";
        private const string HuePart = "PART_Hue";
        private const string HueThumbPart = "PART_HueThumb";
        private const string AlphaPart = "PART_Alpha";
        private const string AlphaThumbPart = "PART_AlphaThumb";
        private const string HexPart = "PART_Hex";
        private const string PresetsPart = "PART_Presets";

        private FrameworkElement _toggle;
        private FrameworkElement _saturationValue;
        private FrameworkElement _saturationValueThumb;
        private FrameworkElement _hue;
        private FrameworkElement _hueThumb;
        private FrameworkElement _alpha;
        private FrameworkElement _alphaThumb;
        private TextBox _hex;
        private ItemsControl _presets;

        // Which surface is being manipulated right now - null outside a drag.
        private FrameworkElement _dragging;

        // Hue is in [0, 360]; saturation and value are fractions in [0, 1].
        // These are the whole of the colour's working state; see the class
        // remarks for why they are kept rather than derived on demand.
        private double _hueDegrees;
        /// <summary>
        /// Hue 0 with saturation and value 1 is pure red, matching the default SelectedColour and
        /// the three brush defaults before any read-back.
        /// </summary>
        private double _saturation = 1d;
        private double _brightness = 1d;
        /// <summary>
        /// True while the control writes SelectedColour from its own channels;
        /// OnSelectedColourChanged then refreshes without re-deriving them.
        /// </summary>
        private bool _updating;

        static ColourPicker()
        {
            // So the default theme style keyed on this type is looked up instead of Control's.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ColourPicker),
                new FrameworkPropertyMetadata(typeof(ColourPicker)));
        }

        public Color SelectedColour
        {
            get => (Color)GetValue(SelectedColourProperty);
            set => SetValue(SelectedColourProperty, value);
        }

        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            set => SetValue(IsDropDownOpenProperty, value);
        }

        public bool ShowAlpha
        {
            get => (bool)GetValue(ShowAlphaProperty);
            set => SetValue(ShowAlphaProperty, value);
        }

        public IEnumerable<Color> Presets
        {
            get => (IEnumerable<Color>)GetValue(PresetsProperty);
            set => SetValue(PresetsProperty, value);
        }

        public Brush SelectedBrush
        {
            get => (Brush)GetValue(SelectedBrushProperty);
        }

        // The pure hue at full saturation and value, for the plane's backdrop.
        // This does not depend on where in the plane the user has pinned the
        // pointer - it follows the hue strip alone.
        public Brush HueBrush
        {
            get => (Brush)GetValue(HueBrushProperty);
        }

        // The colour at the same channels with alpha forced to opaque, for
        // previews that show alpha separately and should not be checkerboarded.
        public Brush OpaqueBrush
        {
            get => (Brush)GetValue(OpaqueBrushProperty);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers come off the old parts before the new ones are fetched, so a template
            // applied again neither leaves old elements wired to this control nor subscribes
            // twice.
            DetachSurface(_saturationValue);
            DetachSurface(_hue);
            DetachSurface(_alpha);

            if (_hex != null)
            {
                _hex.KeyDown -= OnHexKeyDown;
                _hex.LostFocus -= OnHexCommitted;
            }

            if (_presets != null)
            {
                _presets.PreviewMouseLeftButtonDown -= OnPresetPressed;
            }

            if (_toggle != null)
            {
                _toggle.PreviewMouseLeftButtonUp -= OnTogglePressed;
            }

            _toggle = GetTemplateChild(TogglePart) as FrameworkElement;
            _saturationValue = GetTemplateChild(SaturationValuePart) as FrameworkElement;
            _saturationValueThumb = GetTemplateChild(SaturationValueThumbPart) as FrameworkElement;
            _hue = GetTemplateChild(HuePart) as FrameworkElement;
            _hueThumb = GetTemplateChild(HueThumbPart) as FrameworkElement;
            _alpha = GetTemplateChild(AlphaPart) as FrameworkElement;
            _alphaThumb = GetTemplateChild(AlphaThumbPart) as FrameworkElement;
            _hex = GetTemplateChild(HexPart) as TextBox;
            _presets = GetTemplateChild(PresetsPart) as ItemsControl;

            AttachSurface(_saturationValue);
            AttachSurface(_hue);
            AttachSurface(_alpha);

            if (_hex != null)
            {
                _hex.KeyDown += OnHexKeyDown;
                _hex.LostFocus += OnHexCommitted;
            }

            if (_presets != null)
            {
                _presets.PreviewMouseLeftButtonDown += OnPresetPressed;
            }

            if (_toggle != null)
            {
                _toggle.PreviewMouseLeftButtonUp += OnTogglePressed;
            }

            // The template can arrive after SelectedColour was set, so the working channels and
            // thumbs are brought in line with it here.
            ReadBackFromColour(SelectedColour);
            Refresh();
        }

        private void OnTogglePressed(object sender, MouseButtonEventArgs args)
        {
            // SetCurrentValue keeps any binding on IsDropDownOpen in place.
            SetCurrentValue(IsDropDownOpenProperty, !IsDropDownOpen);
        }

        private void AttachSurface(FrameworkElement surface)
        {
            if (surface == null)
            {
                return;
            }

            surface.PreviewMouseLeftButtonDown += OnSurfacePressed;
            surface.MouseMove += OnSurfaceMoved;
            surface.PreviewMouseLeftButtonUp += OnSurfaceReleased;
            surface.SizeChanged += OnSurfaceResized;
        }

        private void DetachSurface(FrameworkElement surface)
        {
            if (surface == null)
            {
                return;
            }

            surface.PreviewMouseLeftButtonDown -= OnSurfacePressed;
            surface.MouseMove -= OnSurfaceMoved;
            surface.PreviewMouseLeftButtonUp -= OnSurfaceReleased;
            surface.SizeChanged -= OnSurfaceResized;
        }

        private void OnSurfaceResized(object sender, SizeChangedEventArgs args)
        {
            // A surface can acquire its real size after the first pass, for
            // instance once the popup has opened - without this the thumbs
            // wait for the next unrelated refresh to appear in useful places.
            PlaceThumbs();
        }

        private void OnSurfacePressed(object sender, MouseButtonEventArgs args)
        {
            if (!(sender is FrameworkElement surface))
            {
                return;
            }

            // So that dragging out past the edge of the surface - which
            // Clamp exists precisely to make pleasant - does not fall back
            // to ordinary pointer behaviour.
            _dragging = surface;
            surface.CaptureMouse();
            TrackPointer(surface, args.GetPosition(surface));
            // Marked handled so the press does not continue to other handlers on the route.
            args.Handled = true;
        }

        private void OnSurfaceMoved(object sender, MouseEventArgs args)
        {
            if (!(sender is FrameworkElement surface)
                || !ReferenceEquals(_dragging, surface)
                || args.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            TrackPointer(surface, args.GetPosition(surface));
        }

        private void OnSurfaceReleased(object sender, MouseButtonEventArgs args)
        {
            if (sender is FrameworkElement surface)
            {
                surface.ReleaseMouseCapture();
            }

            _dragging = null;
        }

        private void TrackPointer(FrameworkElement surface, Point point)
        {
            // At least 1, so an unmeasured surface with ActualWidth 0 cannot divide by zero.
            // Positions beyond the edge clamp: X = 250 on a 200-wide surface gives 1.25, then 1.
            double width = Math.Max(surface.ActualWidth, 1d);
            double height = Math.Max(surface.ActualHeight, 1d);
            double across = Clamp01(point.X / width);
            double down = Clamp01(point.Y / height);

            if (ReferenceEquals(surface, _saturationValue))
            {
                _saturation = across;
                // Y grows downwards, so the top edge is full value and the bottom edge is black.
                _brightness = 1d - down;
            }
            else if (ReferenceEquals(surface, _hue))
            {
                // The right edge gives 360, which FromHsb wraps to 0, the same red as the left
                // edge.
                _hueDegrees = across * 360d;
            }
            else if (ReferenceEquals(surface, _alpha))
            {
                // Only alpha changes on this strip, so hue, saturation and value are left alone.
                // The flag stops the change callback from re-deriving them from the rounded bytes.
                _updating = true;
                try
                {
                    // Math.Round rounds halves to even: across 0.5 gives 127.5, which becomes 128.
                    PublishArgb(
                        SelectedColour.R,
                        SelectedColour.G,
                        SelectedColour.B,
                        (byte)Math.Round(across * 255d));
                }
                finally
                {
                    _updating = false;
                }

                return;
            }
            else
            {
                return;
            }

            Color colour = FromHsb(_hueDegrees, _saturation, _brightness);
            // While this is set, OnSelectedColourChanged skips ReadBackFromColour. Without it,
            // dragging value to the bottom gives black, which reads back as saturation 0 and
            // throws the plane's thumb to the left edge. The byte rounding would also nudge the
            // channels on every move.
            _updating = true;
            try
            {
                // Alpha is carried over from the current colour, so the plane and the hue strip
                // never change opacity.
                PublishArgb(colour.R, colour.G, colour.B, SelectedColour.A);
            }
            finally
            {
                _updating = false;
            }

            Refresh();
        }

        private void OnPresetPressed(object sender, MouseButtonEventArgs args)
        {
            // The swatch itself is content data, not a named part, so this is
            // a single mouse-down handler over the whole ItemsControl rather
            // than one per swatch.
            for (DependencyObject node = args.OriginalSource as DependencyObject;
                 node != null && !ReferenceEquals(node, _presets);
                 node = VisualTreeHelper.GetParent(node))
            {
                // The walk stops at the ItemsControl itself, so its own DataContext is never taken
                // as a swatch. Alpha is kept from the current colour, and this write goes through
                // the change callback, which re-derives the channels.
                if (node is FrameworkElement element && element.DataContext is Color colour)
                {
                    PublishArgb(colour.R, colour.G, colour.B, SelectedColour.A);
                    args.Handled = true;
                    return;
                }
            }
        }

        private void OnHexKeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Enter)
            {
                OnHexCommitted(sender, args);
            }
        }

        private void OnHexCommitted(object sender, RoutedEventArgs args)
        {
            if (_hex == null)
            {
                return;
            }

            if (TryParseHex(_hex.Text, out Color colour))
            {
                // Read back directly, because assigning a colour equal to the current one raises
                // no change callback, yet the working channels must still match what was typed.
                ReadBackFromColour(colour);
                PublishArgb(colour.R, colour.G, colour.B, colour.A);
            }
            else
            {
                // Puts the field back to telling the truth, rather than
                // leaving the user staring at what they typed after we have
                // rejected it.
                Refresh();
            }
        }

        private void PublishArgb(byte r, byte g, byte b, byte a)
        {
            // Through SetCurrentValue, so that a binding on SelectedColour
            // is not replaced by a value we set here ourselves.
            SetCurrentValue(SelectedColourProperty, Color.FromArgb(a, r, g, b));
        }

        private static void OnSelectedColourChanged(
            DependencyObject element,
            DependencyPropertyChangedEventArgs args)
        {
            if (!(element is ColourPicker picker) || !(args.NewValue is Color colour))
            {
                return;
            }

            if (!picker._updating)
            {
                picker.ReadBackFromColour(colour);
            }

            picker.Refresh();
        }

        /// <summary>
        ///     Takes in a colour and works out hue, saturation and value for it.
        /// </summary>
        private void ReadBackFromColour(Color colour)
        {
            (double hue, double saturation, double brightness) = ToHsb(colour);

            // Only where it carries information. A grey, or black or white,
            // passed in from outside offers no hue at all, and taking zero
            // for it would wipe out the one this picker remembers - dragging
            // hue to cyan and then entering '#80808080' into the hex box
            // should not lose the cyan.
            if (saturation > 0 && brightness > 0)
            {
                _hueDegrees = hue;
            }

            _saturation = saturation;
            _brightness = brightness;
        }

        private void Refresh()
        {
            _updating = true;
            try
            {
                Color colour = SelectedColour;
                SetValue(SelectedBrushPropertyKey, Frozen(colour));
                SetValue(OpaqueBrushPropertyKey, Frozen(Color.FromRgb(colour.R, colour.G, colour.B)));
                SetValue(HueBrushPropertyKey, Frozen(FromHsb(_hueDegrees, 1d, 1d)));

                // The text is left alone while the box has keyboard focus, so a refresh during
                // typing does not overwrite half-entered text. The #AARRGGBB form written here is
                // the eight-digit form TryParseHex accepts.
                if (_hex != null && !_hex.IsKeyboardFocusWithin)
                {
                    _hex.Text = $"#{colour.A:X2}{colour.R:X2}{colour.G:X2}{colour.B:X2}";
                }

                PlaceThumbs();
            }
            finally
            {
                _updating = false;
            }
        }

        private void PlaceThumbs()
        {
            Place(_saturationValue, _saturationValueThumb, _saturation, 1d - _brightness);
            Place(_hue, _hueThumb, _hueDegrees / 360d, 0.5d);
            // Alpha comes straight from the colour; hue and the plane come from the retained
            // channels.
            Place(_alpha, _alphaThumb, SelectedColour.A / 255d, 0.5d);
        }

        private static void Place(
            FrameworkElement surface,
            FrameworkElement thumb,
            double across,
            double down)
        {
            // Skipped until the surface has been measured; OnSurfaceResized places the thumbs
            // again once it has.
            if (surface == null || thumb == null
                || surface.ActualWidth <= 0 || surface.ActualHeight <= 0)
            {
                return;
            }

            // Centres the thumb on the point: across 0.25 on a 200-wide surface with a 10-wide
            // thumb gives a left margin of 45.
            double left = across * surface.ActualWidth - thumb.Width / 2d;
            double top = down * surface.ActualHeight - thumb.Height / 2d;
            thumb.Margin = new Thickness(left, top, 0d, 0d);
        }

        private static SolidColorBrush Frozen(Color colour)
        {
            var brush = new SolidColorBrush(colour);
            // A frozen brush is immutable, which lets it be shared and skips change tracking. A
            // new one is made on every refresh.
            brush.Freeze();
            return brush;
        }

        private static double Clamp01(double value)
        {
            if (value < 0)
            {
                return 0;
            }

            if (value > 1)
            {
                return 1;
            }

            return value;
        }

        private static bool TryParseHex(string text, out Color colour)
        {
            colour = Colors.Transparent;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            // TrimStart drops every leading '#', not just one. The length check runs before
            // parsing, so at most eight hex digits reach uint.TryParse and the value always fits.
            string digits = text.Trim().TrimStart('#');
            if ((digits.Length != 6 && digits.Length != 8)
                || !uint.TryParse(
                    digits,
                    NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture,
                    out uint packed))
            {
                return false;
            }

            // The six-digit form is RGB only: no alpha delivered means fully
            // opaque, not whatever the previous colour happened to be.
            if (digits.Length == 6)
            {
                // "#FF8000" thus becomes 0xFFFF8000.
                packed |= 0xFF000000u;
            }

            // Eight digits are read as AARRGGBB, the same order Refresh writes.
            colour = Color.FromArgb(
                (byte)(packed >> 24),
                (byte)(packed >> 16),
                (byte)(packed >> 8),
                (byte)packed);
            return true;
        }

        /// <summary>
        ///     The standard HSV cone, rounding each channel rather than
        ///     truncating it so that a colour read back out is the colour
        ///     that went in.
        /// </summary>
        private static Color FromHsb(double hue, double saturation, double brightness)
        {
            byte Byte(double channel) => (byte)Math.Round(Clamp01(channel) * 255d);

            // Brings any hue into [0, 360): -30 becomes 330 and 360 becomes 0, so the last case
            // below only covers 300 up to 360.
            hue = (hue % 360d + 360d) % 360d;

            double chroma = brightness * saturation;
            double segment = hue / 60d;
            // For example, hue 30 at saturation 1 and value 1 gives chroma 1, segment 0.5, second
            // 0.5 and match 0, hence (255, 128, 0), with 127.5 rounding to the even 128.
            double second = chroma * (1d - Math.Abs(segment % 2d - 1d));
            double match = brightness - chroma;

            (double r, double g, double b) = segment switch
            {
                _ when hue < 60 => (chroma, second, 0d),
                _ when hue < 120 => (second, chroma, 0d),
                _ when hue < 180 => (0d, chroma, second),
                _ when hue < 240 => (0d, second, chroma),
                _ when hue < 300 => (second, 0d, chroma),
                _ => (chroma, 0d, second)
            };

            return Color.FromRgb(Byte(r + match), Byte(g + match), Byte(b + match));
        }

        private static (double hue, double saturation, double brightness) ToHsb(Color colour)
        {
            double r = colour.R / 255d;
            double g = colour.G / 255d;
            double b = colour.B / 255d;

            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double chroma = max - min;

            double hue = 0d;
            if (chroma > 0)
            {
                // Ties between maxima resolve in the order r, g, b. In the red branch the quotient
                // can be negative: magenta (255, 0, 255) gives -1, i.e. -60 degrees, which the
                // final wrap turns into 300.
                hue = 60d * (max == r ? ((g - b) / chroma) % 6d
                    : max == g ? (b - r) / chroma + 2d
                    : (r - g) / chroma + 4d);
            }

            // Black has max 0, so saturation is taken as 0 instead of dividing by zero.
            double saturation = max == 0 ? 0d : chroma / max;
            return ((hue % 360d + 360d) % 360d, saturation, max);
        }
    }
}
