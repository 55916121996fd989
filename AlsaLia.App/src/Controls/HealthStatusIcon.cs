/*
 * Draws a small state badge for a ReadinessState: a translucent disc coloured by state, with a
 * check for Yes, a cross for No and a dash for any other value. A private Progress value from 0 to
 * 1 drives both phases. Play animates it after DelayMs whenever the control loads or State
 * changes, and OnRender splits it into a disc grow-in and a glyph trace. A null State or disabled
 * motion pins Progress at 1, and a null State draws the muted disc alone.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.Controls;

// Animated state glyph for a health-check row. Pure-vector so it stays crisp
// at any DPI: a disc that "draws" in with a back-ease, then the glyph traces
// itself on. null State renders a neutral disc without a glyph.
public class HealthStatusIcon : FrameworkElement
{
    private static readonly Color Success = Color.FromRgb(34, 227, 154);
    private static readonly Color Warning = Color.FromRgb(255, 176, 32);
    private static readonly Color Muted = Color.FromRgb(90, 99, 119);

    public static readonly DependencyProperty StateProperty =
        DependencyProperty.Register(nameof(State), typeof(ReadinessState?), typeof(HealthStatusIcon),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnStateChanged));

    public static readonly DependencyProperty DelayMsProperty =
        DependencyProperty.Register(nameof(DelayMs), typeof(double), typeof(HealthStatusIcon),
            new PropertyMetadata(0.0));

    /// <summary>
    /// Private and defaulting to 1, so an icon that never animates renders fully drawn.
    /// </summary>
    private static readonly DependencyProperty ProgressProperty =
        DependencyProperty.Register("Progress", typeof(double), typeof(HealthStatusIcon),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

    public ReadinessState? State
    {
        get => (ReadinessState?)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    public double DelayMs
    {
        get => (double)GetValue(DelayMsProperty);
        set => SetValue(DelayMsProperty, value);
    }

    public HealthStatusIcon()
    {
        Width = 26;
        Height = 26;
        Loaded += (_, _) => Play();
    }

    private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var icon = (HealthStatusIcon)d;
        if (icon.IsLoaded) icon.Play();
        else icon.InvalidateVisual();
    }

    private void Play()
    {
        // The animation is cleared before setting 1 because a running animation would override the
        // local value.
        if (!Infrastructure.Motion.Enabled || State is null)
        {
            BeginAnimation(ProgressProperty, null);
            SetValue(ProgressProperty, 1.0);
            return;
        }

        var anim = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromMilliseconds(620)))
        {
            // DelayMs postpones the start so several icons can be staggered.
            BeginTime = TimeSpan.FromMilliseconds(DelayMs),
            EasingFunction = Infrastructure.Motion.EaseOut
        };
        // During the BeginTime wait the base value of 0 shows, leaving a 55% disc with no glyph
        // rather than the finished icon.
        SetValue(ProgressProperty, 0.0);
        BeginAnimation(ProgressProperty, anim, HandoffBehavior.SnapshotAndReplace);
    }

    protected override void OnRender(DrawingContext dc)
    {
        var size = Math.Min(ActualWidth, ActualHeight);
        if (size <= 0) { return; }

        var center = new Point(ActualWidth / 2, ActualHeight / 2);
        var p = Math.Clamp((double)GetValue(ProgressProperty), 0.0, 1.0);

        var color = State switch
        {
            ReadinessState.Yes => Success,
            ReadinessState.No => Warning,
            _ => Muted
        };

        // Disc draws in over the first 40% with a back-out overshoot.
        var discIn = Math.Clamp(p / 0.4, 0.0, 1.0);
        // At p = 0, BackOut(0) = 0 gives a scale of 0.55. Near discIn = 0.8, BackOut is about
        // 1.047, so the disc briefly exceeds full size (scale about 1.02) before settling at 1.
        var discScale = State is null ? 1.0 : 0.55 + 0.45 * BackOut(discIn);
        // The 1 px margin keeps the 1.2 px outline inside the bounds at full scale.
        var discRadius = size / 2 * discScale - 1;
        if (discRadius <= 0) { return; }

        dc.DrawEllipse(
            Brush(Color.FromArgb(36, color.R, color.G, color.B)),
            new Pen(Brush(Color.FromArgb(112, color.R, color.G, color.B)), 1.2),
            center, discRadius, discRadius);

        if (State is null) { return; }

        // Glyph traces itself from 30% to 100% of the progress.
        var strokeIn = Math.Clamp((p - 0.3) / 0.7, 0.0, 1.0);
        if (strokeIn <= 0) { return; }

        var pen = new Pen(Brush(color), Math.Max(1.6, size * 0.085))
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round
        };

        // Glyph points, normalized 0..1 inside the disc.
        var ox = center.X - size / 2;
        var oy = center.Y - size / 2;
        // Maps against the full square rather than the scaled disc, so the glyph does not move
        // with the overshoot.
        Point At(double x, double y) => new(ox + x * size, oy + y * size);

        switch (State)
        {
            case ReadinessState.Yes:
                DrawPolyline(dc, pen, strokeIn, At(0.30, 0.52), At(0.44, 0.66), At(0.71, 0.37));
                break;

            case ReadinessState.No:
                // Two strokes, staggered: "×".
                DrawPolyline(dc, pen, Math.Clamp(strokeIn * 2, 0, 1), At(0.35, 0.35), At(0.65, 0.65));
                DrawPolyline(dc, pen, Math.Clamp(strokeIn * 2 - 1, 0, 1), At(0.65, 0.35), At(0.35, 0.65));
                break;

            default:
                DrawPolyline(dc, pen, strokeIn, At(0.34, 0.50), At(0.66, 0.50));
                break;
        }
    }

    /// <summary>
    /// Draws only the leading fraction of the path's total length, so animating fraction traces the
    /// polyline on.
    /// </summary>
    private static void DrawPolyline(DrawingContext dc, Pen pen, double fraction, params Point[] pts)
    {
        if (fraction <= 0) { return; }

        double total = 0;
        for (var i = 1; i < pts.Length; i++) { total += (pts[i] - pts[i - 1]).Length; }

        // Example, the check mark at size 26: the segments are about 5.15 and 10.30 px, 15.45 in
        // total. At fraction 0.5 the first segment is drawn whole and the second stops about 25%
        // along.
        var remaining = total * fraction;
        var geom = new StreamGeometry();
        using (var ctx = geom.Open())
        {
            ctx.BeginFigure(pts[0], isFilled: false, isClosed: false);
            for (var i = 1; i < pts.Length && remaining > 0; i++)
            {
                var seg = pts[i] - pts[i - 1];
                var len = seg.Length;
                if (len <= remaining)
                {
                    ctx.LineTo(pts[i], isStroked: true, isSmoothJoin: true);
                    remaining -= len;
                }
                else
                {
                    // Interpolates linearly along the segment that holds the cut-off point; the
                    // loop then ends because remaining is 0.
                    ctx.LineTo(pts[i - 1] + seg * (remaining / len), isStroked: true, isSmoothJoin: true);
                    remaining = 0;
                }
            }
        }

        geom.Freeze();
        dc.DrawGeometry(null, pen, geom);
    }

    private static double BackOut(double x)
    {
        const double s = 1.70158;
        // Returns 0 at x = 0 and 1 at x = 1, and exceeds 1 in between, which gives the overshoot.
        return 1 + (s + 1) * Math.Pow(x - 1, 3) + s * Math.Pow(x - 1, 2);
    }

    private static SolidColorBrush Brush(Color c)
    {
        var b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }
}
