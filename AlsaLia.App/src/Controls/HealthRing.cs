/*
 * Draws a 0–100 score as a 270° ring gauge with its gap at the bottom, built entirely from vector
 * geometry in OnRender. Once the control is loaded, setting Score does not redraw directly: it
 * starts an animation of Progress, and OnRender reads Progress for the arc length, colour, number
 * and rating label, so all of them count up together. Score stays at -1 until a value is set, and
 * OnRender shows that as "--" with no arc and no rating. When motion is disabled, Progress jumps
 * straight to the target.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AlsaLia.App.Controls;

// Circular health ring. Pure vectors (no raster or anti-alias artifacts at any
// DPI), branded two-stop gradient arc with a glow pass + end dot, a faint glass
// track, count-up animation on mount, and a readiness label. Code-drawn so it
// stays crisp and cheap on the GPU.
public class HealthRing : FrameworkElement
{
    /// <summary>
    /// Defaults to -1, meaning no score yet; its change callback drives Progress rather than asking
    /// for a re-render through metadata.
    /// </summary>
    public static readonly DependencyProperty ScoreProperty =
        DependencyProperty.Register(nameof(Score), typeof(int), typeof(HealthRing),
            new PropertyMetadata(-1, OnScoreChanged));

    /// <summary>
    /// The value actually drawn, on the same 0–100 scale as Score; animations write it and every
    /// change re-renders.
    /// </summary>
    public static readonly DependencyProperty ProgressProperty =
        DependencyProperty.Register(nameof(Progress), typeof(double), typeof(HealthRing),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Stroke width in device-independent pixels; it also sets the glow width, the tick inset and
    /// the end dot size.
    /// </summary>
    public static readonly DependencyProperty ThicknessProperty =
        DependencyProperty.Register(nameof(Thickness), typeof(double), typeof(HealthRing),
            new FrameworkPropertyMetadata(14.0, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// The default text is localised once, when the type's static fields initialise.
    /// </summary>
    public static readonly DependencyProperty CaptionProperty =
        DependencyProperty.Register(nameof(Caption), typeof(string), typeof(HealthRing),
            new FrameworkPropertyMetadata(Localization.Loc.T("HEALTH SCORE"), FrameworkPropertyMetadataOptions.AffectsRender));

    public int Score
    {
        get => (int)GetValue(ScoreProperty);
        set => SetValue(ScoreProperty, value);
    }

    public double Progress
    {
        get => (double)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    public double Thickness
    {
        get => (double)GetValue(ThicknessProperty);
        set => SetValue(ThicknessProperty, value);
    }

    public string Caption
    {
        get => (string)GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    // Danger -> warning -> accent as the score climbs.
    private static readonly Color Danger = Color.FromRgb(255, 77, 109);
    private static readonly Color Warning = Color.FromRgb(255, 176, 32);
    private static readonly Color Accent = Color.FromRgb(0, 224, 255);
    private static readonly Color Violet = Color.FromRgb(139, 92, 246);

    private static readonly Brush TrackBrush = Frozen(new SolidColorBrush(Color.FromRgb(22, 27, 38)));
    private static readonly Brush TickBrush = Frozen(new SolidColorBrush(Color.FromArgb(64, 138, 147, 166)));
    private static readonly Brush TextBrush = Frozen(new SolidColorBrush(Color.FromRgb(232, 236, 244)));
    private static readonly Brush MutedBrush = Frozen(new SolidColorBrush(Color.FromRgb(138, 147, 166)));

    private static readonly Typeface NumberFace =
        new(new FontFamily("Bahnschrift, Segoe UI"), FontStyles.Normal, FontWeights.SemiBold, FontStretches.SemiCondensed);
    private static readonly Typeface CaptionFace =
        new(new FontFamily("Bahnschrift, Segoe UI"), FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);

    /// <summary>
    /// Same colour as TextBrush, kept as a Color so the score number can be blended toward the arc
    /// colour.
    /// </summary>
    private static readonly Color TextColor = Color.FromRgb(232, 236, 244);

    private static T Frozen<T>(T f) where T : Freezable { f.Freeze(); return f; }

    public HealthRing()
    {
        Loaded += (_, _) => AnimateTo(Score, fromZero: true);
    }

    private static void OnScoreChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var ring = (HealthRing)d;
        // An old value below 0 means this is the first real score, so it counts up from 0 with the
        // longer duration. Before loading it only redraws, because the Loaded handler animates
        // later.
        if (ring.IsLoaded) ring.AnimateTo((int)e.NewValue, fromZero: (int)e.OldValue < 0);
        else ring.InvalidateVisual();
    }

    private void AnimateTo(int score, bool fromZero)
    {
        var clamped = Math.Clamp(score, 0, 100);
        if (score < 0) { clamped = 0; }

        // The animation must be cleared first, because an active animation overrides a locally set
        // value.
        if (!Infrastructure.Motion.Enabled)
        {
            BeginAnimation(ProgressProperty, null);
            Progress = clamped;
            return;
        }

        // Without From, the animation starts from the current animated value. SnapshotAndReplace
        // takes that snapshot, so a score change mid-count retargets smoothly instead of jumping.
        var anim = new DoubleAnimation
        {
            To = clamped,
            Duration = new Duration(TimeSpan.FromMilliseconds(fromZero ? 1500 : 900)),
            EasingFunction = Infrastructure.Motion.EaseOutStrong
        };
        if (fromZero) { anim.From = 0; }

        BeginAnimation(ProgressProperty, anim, HandoffBehavior.SnapshotAndReplace);
    }

    /// <summary>
    /// Example: 52.5 falls in the second band with t = 0.5, halfway between Danger and Warning.
    /// </summary>
    public static Color ColorFor(double score)
    {
        if (score <= 40) { return Danger; }
        if (score <= 65) { return Lerp(Danger, Warning, (score - 40) / 25.0); }
        if (score <= 85) { return Lerp(Warning, Accent, (score - 65) / 20.0); }
        return Accent;
    }

    /// <summary>
    /// The byte casts truncate, so halfway from Danger to Warning gives (255, 126, 70).
    /// </summary>
    private static Color Lerp(Color a, Color b, double t)
    {
        t = Math.Clamp(t, 0.0, 1.0);
        return Color.FromArgb(
            255,
            (byte)(a.R + (b.R - a.R) * t),
            (byte)(a.G + (b.G - a.G) * t),
            (byte)(a.B + (b.B - a.B) * t));
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // An unbounded axis falls back to 220, and the smaller side wins. For example, width 300
        // with infinite height measures 220 × 220.
        var w = double.IsInfinity(availableSize.Width) ? 220 : availableSize.Width;
        var h = double.IsInfinity(availableSize.Height) ? 220 : availableSize.Height;
        var side = Math.Min(w, h);
        return new Size(side, side);
    }

    protected override void OnRender(DrawingContext dc)
    {
        var size = Math.Min(ActualWidth, ActualHeight);
        if (size <= 0) { return; }

        var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        var center = new Point(ActualWidth / 2, ActualHeight / 2);
        var thickness = Thickness;
        // Example: size 220 and thickness 14 give 110 − 7 − 6 = 97. The glow pen's half-width, (14
        // + 12) / 2 = 13, then reaches exactly 110, the edge.
        var radius = size / 2 - thickness / 2 - 6;
        if (radius <= 4) { return; }

        // Angles are in screen space with y growing downward, so 135° is lower left and the
        // clockwise sweep passes the top and ends at 405°, lower right.
        const double startAngle = 135; // gap at the bottom
        const double totalSweep = 270;

        var trackPen = new Pen(TrackBrush, thickness)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        };
        dc.DrawGeometry(null, trackPen, Arc(center, radius, startAngle, totalSweep));

        // Faint instrument ticks just inside the arc.
        var tickPen = new Pen(TickBrush, 1.2);
        // Draws 31 ticks 9° apart. Every fifth tick (i = 0, 5, …, 30) is 6 px long and the others
        // are 3 px, all starting 7 px inside the track's inner edge.
        for (var i = 0; i <= 30; i++)
        {
            var angle = (startAngle + totalSweep * i / 30.0) * Math.PI / 180.0;
            var outer = radius - thickness / 2 - 7;
            var inner = outer - (i % 5 == 0 ? 6 : 3);
            dc.DrawLine(tickPen,
                new Point(center.X + outer * Math.Cos(angle), center.Y + outer * Math.Sin(angle)),
                new Point(center.X + inner * Math.Cos(angle), center.Y + inner * Math.Sin(angle)));
        }

        // Reads the animated Progress rather than Score, so during the count-up the arc, colour
        // and number move in step.
        var progress = Math.Clamp(Progress, 0, 100);
        var hasScore = Score >= 0;
        var arcColor = ColorFor(progress);

        // At 0.2 or below, no arc, glow or end dot is drawn and only the track and ticks show.
        if (hasScore && progress > 0.2)
        {
            // Example: progress 50 gives a sweep of 135°, so the arc ends at 270°, the top of the
            // ring.
            var sweep = totalSweep * progress / 100.0;
            var arcGeom = Arc(center, radius, startAngle, sweep);

            // Glow: a wide translucent pass behind the gradient arc.
            var glowColor = progress >= 85 ? Violet : Lerp(arcColor, Violet, 0.35);
            // The glow colour blends 35% toward Violet, or is pure Violet from 85 up. The gradient
            // endpoints are relative to the arc's bounding box and run from lower left to upper
            // right.
            var gradient = new LinearGradientBrush(arcColor, glowColor, new Point(0, 1), new Point(1, 0));
            gradient.Freeze();

            var glow = new SolidColorBrush(Color.FromArgb(38, arcColor.R, arcColor.G, arcColor.B));
            glow.Freeze();
            // The glow pen is drawn first, 12 px wider and at alpha 38, so the gradient stroke
            // sits on top of it.
            dc.DrawGeometry(null, new Pen(glow, thickness + 12) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, arcGeom);
            dc.DrawGeometry(null, new Pen(gradient, thickness) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, arcGeom);

            // End cap dot.
            var endAngle = (startAngle + sweep) * Math.PI / 180.0;
            // The dot radius is 0.22 of the thickness, which is 3.08 for thickness 14.
            var end = new Point(center.X + radius * Math.Cos(endAngle), center.Y + radius * Math.Sin(endAngle));
            dc.DrawEllipse(Brushes.White, null, end, thickness * 0.22, thickness * 0.22);
        }

        // Score number + caption + state.
        var numberText = hasScore ? Math.Round(progress).ToString("0", CultureInfo.InvariantCulture) : "--";
        // Blends the text colour 25% toward the arc colour; with no score the number is muted.
        var numberBrush = hasScore ? new SolidColorBrush(Lerp(TextColor, arcColor, 0.25)) : MutedBrush;
        var number = new FormattedText(numberText, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            NumberFace, size * 0.27, numberBrush, dpi);
        // The number is raised by 3.5% of the size to leave room for the caption below it.
        dc.DrawText(number, new Point(center.X - number.Width / 2, center.Y - number.Height / 2 - size * 0.035));

        var caption = new FormattedText(Caption, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            CaptionFace, Math.Max(10, size * 0.05), MutedBrush, dpi);
        dc.DrawText(caption, new Point(center.X - caption.Width / 2, center.Y + number.Height / 2 - size * 0.03));

        if (hasScore)
        {
            // The rating uses the animated progress, so the label steps through states during the
            // count-up.
            var state = new FormattedText(Rating(progress), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                CaptionFace, Math.Max(10, size * 0.055), new SolidColorBrush(arcColor), dpi);
            // State label sits low, in the gap of the ring.
            dc.DrawText(state, new Point(center.X - state.Width / 2, center.Y + radius * 0.78));
        }
    }

    /// <summary>
    /// The thresholds are inclusive lower bounds on the unrounded value. For example, 89.6 displays
    /// as 90 but rates GOOD.
    /// </summary>
    private static string Rating(double score) => score switch
    {
        >= 90 => Localization.Loc.T("EXCELLENT"),
        >= 75 => Localization.Loc.T("GOOD"),
        >= 50 => Localization.Loc.T("NEEDS TUNING"),
        _ => Localization.Loc.T("POOR")
    };

    private static Geometry Arc(Point c, double r, double startDeg, double sweepDeg)
    {
        // ArcTo draws nothing when start equals end, so a full circle is capped just below 360°;
        // the calls here pass at most 270.
        sweepDeg = Math.Min(sweepDeg, 359.9);
        var startRad = startDeg * Math.PI / 180.0;
        var endRad = (startDeg + sweepDeg) * Math.PI / 180.0;
        var start = new Point(c.X + r * Math.Cos(startRad), c.Y + r * Math.Sin(startRad));
        var end = new Point(c.X + r * Math.Cos(endRad), c.Y + r * Math.Sin(endRad));
        var geom = new StreamGeometry();
        using (var ctx = geom.Open())
        {
            ctx.BeginFigure(start, false, false);
            // The large-arc flag must be set above 180°, or ArcTo would take the short way between
            // the same endpoints.
            ctx.ArcTo(end, new Size(r, r), 0, sweepDeg > 180, SweepDirection.Clockwise, true, true);
        }

        geom.Freeze();
        return geom;
    }
}
