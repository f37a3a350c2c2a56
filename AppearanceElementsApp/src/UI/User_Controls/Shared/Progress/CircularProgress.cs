using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AppearanceElementsApp.UI.User_Controls.Shared.Progress;

/// <summary>
/// A ring progress indicator. Determinate by default - the ring fills from 12 o'clock clockwise to
/// <see cref="Progress"/> per cent - or when <see cref="IsIndeterminate"/> is true, a fixed-length
/// arc spins continuously while the task's real progress is unknown. Size it with Width/Height;
/// it resizes to fit. The band is a rounded square with a circular hole, and the progress arc is
/// drawn clipped to it. Set <see cref="ProgressColor"/> to tint the fill and
/// <see cref="TrackColor"/> for the band it animates over.
/// </summary>
public class CircularProgress : FrameworkElement
{
    /// <summary>
    /// Progress is a percentage. OnRender clamps it to 0..100 and maps it onto 360°, so 25 draws a
    /// 90° arc and 150 draws a full ring. AffectsRender makes each change redraw.
    /// </summary>
    public static readonly DependencyProperty ProgressProperty =
        DependencyProperty.Register(nameof(Progress), typeof(double), typeof(CircularProgress),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// This is the only property with a change callback, because switching mode has to start or
    /// stop the spin animation as well as redraw.
    /// </summary>
    public static readonly DependencyProperty IsIndeterminateProperty =
        DependencyProperty.Register(nameof(IsIndeterminate), typeof(bool), typeof(CircularProgress),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnAnimationStateChanged));

    public static readonly DependencyProperty ProgressColorProperty =
        DependencyProperty.Register(nameof(ProgressColor), typeof(Brush), typeof(CircularProgress),
            new FrameworkPropertyMetadata(Brushes.DodgerBlue, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty TrackColorProperty =
        DependencyProperty.Register(nameof(TrackColor), typeof(Brush), typeof(CircularProgress),
            new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(48, 128, 128, 128)), FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// OnRender reads this in one place only. At 1 or more it draws a solid disc instead of the
    /// clipped band and arc.
    /// </summary>
    public static readonly DependencyProperty StrokeRatioProperty =
        DependencyProperty.Register(nameof(StrokeRatio), typeof(double), typeof(CircularProgress),
            new FrameworkPropertyMetadata(0.5, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// The arc length in degrees while indeterminate. It is not clamped. At 360 or more,
    /// BuildSegment returns a full ring, and at 0 or less nothing is drawn over the track.
    /// </summary>
    public static readonly DependencyProperty IndeterminateSweepProperty =
        DependencyProperty.Register(nameof(IndeterminateSweep), typeof(double), typeof(CircularProgress),
            new FrameworkPropertyMetadata(140d, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty HoleRatioProperty =
        DependencyProperty.Register(nameof(HoleRatio), typeof(double), typeof(CircularProgress),
            new FrameworkPropertyMetadata(0.64, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty CornerRadiusRatioProperty =
        DependencyProperty.Register(nameof(CornerRadiusRatio), typeof(double), typeof(CircularProgress),
            new FrameworkPropertyMetadata(0.125, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty EndCapRoundnessProperty =
        DependencyProperty.Register(nameof(EndCapRoundness), typeof(double), typeof(CircularProgress),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

    // The segment is built out to this fraction of the size, past the band's outer edge, so the
    // band's clip trims it to shape.
    private const double SegmentOuterRatio = 0.75;
    /// <summary>
    /// One full turn every 1.4 seconds.
    /// </summary>
    private static readonly Duration SpinPeriod = TimeSpan.FromSeconds(1.4);
    /// <summary>
    /// One transform is reused by every render. The drawing refers to it, so animating its Angle
    /// turns the arc without OnRender running again.
    /// </summary>
    private readonly RotateTransform _spin = new();

    public double Progress
    {
        get => (double)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    public bool IsIndeterminate
    {
        get => (bool)GetValue(IsIndeterminateProperty);
        set => SetValue(IsIndeterminateProperty, value);
    }

    public Brush? ProgressColor
    {
        get => (Brush?)GetValue(ProgressColorProperty);
        set => SetValue(ProgressColorProperty, value);
    }

    public Brush? TrackColor
    {
        get => (Brush?)GetValue(TrackColorProperty);
        set => SetValue(TrackColorProperty, value);
    }

    public double StrokeRatio
    {
        get => (double)GetValue(StrokeRatioProperty);
        set => SetValue(StrokeRatioProperty, value);
    }

    public double IndeterminateSweep
    {
        get => (double)GetValue(IndeterminateSweepProperty);
        set => SetValue(IndeterminateSweepProperty, value);
    }

    /// <summary>
    /// Diameter of the clipped-out centre as a fraction of the full diameter, so the remaining
    /// <c>1 - HoleRatio</c> of it is the stroke - 0.64 leaves 18% stroke on each side.
    /// </summary>
    public double HoleRatio
    {
        get => (double)GetValue(HoleRatioProperty);
        set => SetValue(HoleRatioProperty, value);
    }

    /// <summary>
    /// Radius of the band's corners as a fraction of the element size - 0.5 is a
    /// circle, 0 is sharp right angles.
    /// </summary>
    public double CornerRadiusRatio
    {
        get => (double)GetValue(CornerRadiusRatioProperty);
        set => SetValue(CornerRadiusRatioProperty, value);
    }

    /// <summary>
    /// How round the arc ends are - 0 keeps them flat, 1 makes them fully round.
    /// </summary>
    public double EndCapRoundness
    {
        get => (double)GetValue(EndCapRoundnessProperty);
        set => SetValue(EndCapRoundnessProperty, value);
    }

    public CircularProgress()
    {
        // Visibility is the second input to the spin state, so the animation stops while hidden
        // and restarts when shown.
        IsVisibleChanged += (_, _) => UpdateAnimation();
    }

    private static void OnAnimationStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        ((CircularProgress)d).UpdateAnimation();

    /// <summary>
    /// Start/stop the spin animation to match <see cref="IsIndeterminate"/> and on-screen
    /// visibility - a running animation still consumes resources while hidden.
    /// </summary>
    private void UpdateAnimation()
    {
        if (IsIndeterminate && IsVisible)
        {
            // Each call starts a fresh 0→360 animation, so the spin jumps back to 12 o'clock
            // whenever visibility or mode turns it on again.
            var spin = new DoubleAnimation(0, 360, SpinPeriod) { RepeatBehavior = RepeatBehavior.Forever };
            _spin.BeginAnimation(RotateTransform.AngleProperty, spin);

            return;
        }

        // A null animation removes the running one, and Angle returns to its base value of 0.
        _spin.BeginAnimation(RotateTransform.AngleProperty, null);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var width = availableSize.Width;
        var height = availableSize.Height;

        // With no limit in either direction it asks for no space, so it needs an explicit
        // Width/Height in such a container.
        if (double.IsInfinity(width) && double.IsInfinity(height))
        {
            return new Size(0, 0);
        }

        // Resize to fill the available space, keeping the ring a true circle.
        var side = Math.Min(double.IsInfinity(width) ? height : width,
            double.IsInfinity(height) ? width : height);

        // For example, 200 × infinity available gives 200 × 200.
        return new Size(side, side);
    }

    protected override void OnRender(DrawingContext dc)
    {
        // Drawing uses a centred square of the smaller side. For example, 200 × 120 gives size 120
        // and topLeft (40, 0).
        var size = Math.Min(ActualWidth, ActualHeight);

        if (size <= 0)
        {
            return;
        }

        var topLeft = new Point((ActualWidth - size) / 2, (ActualHeight - size) / 2);
        var center = new Point(topLeft.X + size / 2, topLeft.Y + size / 2);
        // Recentred on every render because the size can change between layouts.
        _spin.CenterX = center.X;
        _spin.CenterY = center.Y;

        // A full ring has no gap to round, so none of the clip machinery is needed.
        if (StrokeRatio >= 1)
        {
            dc.PushTransform(_spin);
            dc.DrawEllipse(ProgressColor, null, center, size / 2, size / 2);
            dc.Pop();

            return;
        }

        // The hole is kept between 5% and 95% of the diameter. At size 100 and the default 0.64,
        // the hole radius is 32.
        var holeRadius = size * Math.Clamp(HoleRatio, 0.05, 0.95) / 2;
        // The ratio is multiplied by the full size. So 0.125 at size 100 gives a corner radius of
        // 12.5, and the 0.5 cap gives a circle.
        var cornerRadius = size * Math.Clamp(CornerRadiusRatio, 0, 0.5);

        var bounds = new RectangleGeometry(new Rect(topLeft, new Size(size, size)), cornerRadius, cornerRadius);
        var center1 = new EllipseGeometry(center, holeRadius, holeRadius);
        var band = new CombinedGeometry(GeometryCombineMode.Exclude, bounds, center1);
        // The band is used twice, as the track fill and as the arc's clip, so it is built once and
        // frozen.
        band.Freeze();

        // Always draw the whole background band, even while indeterminate, so the spinning ring
        // keeps an obvious region to rotate through.
        if (TrackColor is not null)
        {
            dc.DrawGeometry(TrackColor, null, band);
        }

        var sweep = IsIndeterminate
            ? IndeterminateSweep
            : Math.Clamp(Progress, 0, 100) / 100 * 360;

        // This also covers 0% progress and a zero or negative IndeterminateSweep.
        if (sweep <= 0)
        {
            return;
        }

        // At size 100 with hole radius 32, thickness is 43 and the outer radius is 75. That is
        // past the square's half-diagonal of about 70.7, so even sharp corners get filled.
        var thickness = size * SegmentOuterRatio - holeRadius; // Reaches past the band - see SegmentOuterRatio.
        var ring = BuildSegment(center, holeRadius, thickness, sweep, EndCapRoundness);

        // The clip is pushed before the rotation so the band stays still while only the arc turns.
        // The two Pops undo them in reverse order.
        dc.PushClip(band);
        dc.PushTransform(_spin);
        dc.DrawGeometry(ProgressColor, null, ring);
        dc.Pop();
        dc.Pop();
    }

    /// <summary>
    /// Builds the progress segment geometry by widening an arc along the annulus centreline.
    /// Spans <c>-90°</c> → <c>-90° + sweep</c> (clockwise from 12 o'clock). Returned frozen.
    /// </summary>
    /// <param name="roundness">0 = flat end caps, 1 = fully round end caps.</param>
    private static Geometry BuildSegment(Point center, double innerRadius, double thickness, double sweepDegrees,
        double roundness)
    {
        var outerRadius = innerRadius + thickness;

        // A sweep of 360 or more has no ends to cap, so it becomes a plain annulus.
        if (sweepDegrees >= 360)
        {
            var full = new CombinedGeometry(GeometryCombineMode.Exclude,
                new EllipseGeometry(center, outerRadius, outerRadius),
                new EllipseGeometry(center, innerRadius, innerRadius));
            full.Freeze();

            return full;
        }

        // This is the centreline of the stroke, halfway between the inner radius and the outer
        // radius.
        var radius = innerRadius + thickness / 2;

        // How far the rounded caps reach past the arc's ends, as a length and as the matching
        // angle along the centreline; the arc is trimmed by that angle at both ends.
        var capLength = Math.Clamp(roundness, 0, 1) * thickness / 2;
        // The cap length is converted to an angle along the centreline. With thickness 43 and
        // roundness 1, capLength is 21.5, radius is 53.5, and capAngle is about 23°.
        var capAngle = capLength / radius * 180 / Math.PI;
        var start = -90 + capAngle;
        var end = -90 + sweepDegrees - capAngle;

        Geometry band;

        // With the numbers above, any sweep under about 46° lands here.
        if (end - start < 0.05)
        {
            // Too little arc left after trimming: draw a single short stroke of the full
            // thickness with round caps around the middle of the sweep.
            var centerAngle = -90 + sweepDegrees / 2;
            // A ±0.01° arc is nearly a point. Its round caps widen it into a blob about as wide as
            // the band.
            band = ArcPath(center, radius, centerAngle - 0.01, centerAngle + 0.01)
                .GetWidenedPathGeometry(new Pen(Brushes.Black, thickness)
                    { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round });
        }
        else
        {
            var arcPath = ArcPath(center, radius, start, end);

            // Widen the trimmed arc to the thickness less the caps, then round it by widening
            // that outline by the cap length.
            var fullSweep = thickness - 2 * capLength;

            // At roundness 1 this is exactly 0, because the caps take the whole thickness. The
            // trimmed arc is then widened once with round caps.
            if (fullSweep <= 0.01)
            {
                band = arcPath.GetWidenedPathGeometry(new Pen(Brushes.Black, thickness)
                    { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round });
            }
            else
            {
                var baseband = arcPath.GetWidenedPathGeometry(new Pen(Brushes.Black, fullSweep)
                    { StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Flat });

                if (capLength <= 0.01)
                {
                    band = baseband;
                }
                else
                {
                    // Widening the flat band's outline by capLength on each side rounds its ends.
                    // The union keeps the interior, since a widened outline is only a stroke
                    // around the edge.
                    var endCaps = baseband.GetWidenedPathGeometry(new Pen(Brushes.Black, capLength * 2)
                        { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round });

                    band = new CombinedGeometry(GeometryCombineMode.Union, baseband, endCaps);
                }
            }
        }

        band.Freeze();

        return band;
    }

    private static PathGeometry ArcPath(Point center, double radius, double startDegrees, double endDegrees)
    {
        var figure = new PathFigure
        {
            StartPoint = PointOnCircle(center, radius, startDegrees),
            IsClosed = false,
            IsFilled = false
        };

        figure.Segments.Add(new ArcSegment(
            PointOnCircle(center, radius, endDegrees),
            new Size(radius, radius),
            0,
            endDegrees - startDegrees > 180,
            SweepDirection.Clockwise,
            true));

        var path = new PathGeometry();
        path.Figures.Add(figure);

        return path;
    }

    private static Point PointOnCircle(Point center, double radius, double angleDegrees)
    {
        var radians = angleDegrees * Math.PI / 180;

        // Screen y grows downward, so increasing angles run clockwise and -90° is 12 o'clock.
        return new Point(center.X + radius * Math.Cos(radians), center.Y + radius * Math.Sin(radians));
    }
}
