/*
 * Draws a scrolling frametime line. Samples from the bound collection are copied into a private
 * buffer. New additions start a per-frame CompositionTarget.Rendering hook, which keeps redrawing
 * until no sample has arrived for 600 ms, and OnRender plots the last WindowSize+1 values. The
 * vertical scale eases toward a rounded ceiling above the visible peak. Between arrivals the line
 * slides left by the fraction of an estimated sample interval that has elapsed. Loaded, Unloaded
 * and OnSamplesChanged keep the collection subscription matched to the control's time in the tree.
 */
using System.Windows;
using System.Windows.Media;

namespace AlsaLia.App.Controls;

// Smooth, full-width frametime line (ms) charted from the doubles in Samples; redraws on every
// CompositionTarget.Rendering tick via OnRender while new samples keep arriving.
public class FrametimeGraph : FrameworkElement
{
    public static readonly DependencyProperty SamplesProperty =
        DependencyProperty.Register(nameof(Samples), typeof(System.Collections.IEnumerable), typeof(FrametimeGraph),
            new PropertyMetadata(null, OnSamplesChanged));

    public static readonly DependencyProperty WindowSizeProperty =
        DependencyProperty.Register(nameof(WindowSize), typeof(int), typeof(FrametimeGraph),
            new FrameworkPropertyMetadata(240, FrameworkPropertyMetadataOptions.AffectsRender));

    public System.Collections.IEnumerable Samples
    {
        get { return (System.Collections.IEnumerable)GetValue(SamplesProperty); }
        set { SetValue(SamplesProperty, value); }
    }

    public int WindowSize
    {
        get { return (int)GetValue(WindowSizeProperty); }
        set { SetValue(WindowSizeProperty, value); }
    }

    // Recent samples, capped at MaxBuffer.
    private const int MaxBuffer = 1024;
    /// <summary>
    /// Private copy of the samples, so drawing never enumerates the bound collection; Trim drops
    /// the oldest entries from the front.
    /// </summary>
    private readonly List<double> _buffer = new();
    private bool _renderingHooked;
    private DateTime _lastSampleAt = DateTime.MinValue;
    /// <summary>
    /// Smoothed gap between sample batches, used to slide the line between arrivals.
    /// </summary>
    private double _sampleIntervalMs = 33; // EMA 33 ms ≈ 30 Hz
    private double _yMax = 25;             // smoothly chased up to ~1.25× the window's peak

    // Frozen rendering assets — line gradient end-to-end, glow as a wider faded copy, filled area.
    private static readonly Brush AreaBrush;
    private static readonly Pen LinePen;
    private static readonly Pen GlowPen;
    private static readonly Pen GridPen;
    private static readonly Brush LabelBrush;
    private static readonly Typeface LabelFace;

    static FrametimeGraph()
    {
        GridPen = FrozenPen(Color.FromArgb(0x22, 0x8A, 0x93, 0xA6), 1, dashed: true);
        LabelBrush = FrozenBrush(Color.FromArgb(0x99, 0x8A, 0x93, 0xA6));
        LabelFace = new Typeface(new FontFamily("Bahnschrift, Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.SemiCondensed);

        var lineBrush = new LinearGradientBrush(
            Color.FromRgb(0x8B, 0x5C, 0xF6),  // Violet
            Color.FromRgb(0x00, 0xE0, 0xFF),  // Cyan
            new Point(0, 0.5), new Point(1, 0.5));
        lineBrush.Freeze();
        LinePen = new Pen(lineBrush, 2) { LineJoin = PenLineJoin.Round, StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
        LinePen.Freeze();

        var glowBrush = new LinearGradientBrush(
            Color.FromArgb(0x00, 0x8B, 0x5C, 0xF6),
            Color.FromArgb(0x40, 0x00, 0xE0, 0xFF),
            new Point(0, 0.5), new Point(1, 0.5));
        glowBrush.Freeze();
        GlowPen = new Pen(glowBrush, 8) { LineJoin = PenLineJoin.Round };
        GlowPen.Freeze();

        var areaBrush = new LinearGradientBrush(
            Color.FromArgb(0x30, 0x00, 0xE0, 0xFF),
            Color.FromArgb(0x00, 0x8B, 0x5C, 0xF6),
            new Point(0.5, 0), new Point(0.5, 1));
        areaBrush.Freeze();
        AreaBrush = areaBrush;
    }

    private static Pen FrozenPen(Color c, double w, bool dashed = false)
    {
        var p = new Pen(FrozenBrush(c), w);
        if (dashed) p.DashStyle = new DashStyle(new double[] { 3, 4 }, 0);
        p.Freeze();
        return p;
    }

    private static Brush FrozenBrush(Color c) { var b = new SolidColorBrush(c); b.Freeze(); return b; }

    public FrametimeGraph()
    {
        ClipToBounds = true;
        // Stops the per-frame redraw and the collection subscription when the control leaves the
        // tree, so neither the static Rendering event nor a live Samples collection keeps it alive;
        // coming back subscribes again and reloads what arrived meanwhile.
        Unloaded += (_, _) =>
        {
            Unhook();
            if (Samples is System.Collections.Specialized.INotifyCollectionChanged occ) occ.CollectionChanged -= OnCollectionChanged;
        };
        Loaded += (_, _) =>
        {
            if (Samples is not System.Collections.Specialized.INotifyCollectionChanged occ) return;
            // Removing first avoids a double subscription when OnSamplesChanged already subscribed
            // before the first load.
            occ.CollectionChanged -= OnCollectionChanged;
            occ.CollectionChanged += OnCollectionChanged;
            // Reloading catches up on items added while unloaded, since no events were handled
            // then.
            Reload();
        };
    }

    private static void OnSamplesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var g = (FrametimeGraph)d;
        // Moves the handler from the old collection to the new one, then rebuilds the buffer; a
        // plain IEnumerable is read once here and not followed afterwards.
        if (e.OldValue is System.Collections.Specialized.INotifyCollectionChanged oldOcc) oldOcc.CollectionChanged -= g.OnCollectionChanged;
        if (e.NewValue is System.Collections.Specialized.INotifyCollectionChanged newOcc) newOcc.CollectionChanged += g.OnCollectionChanged;
        g.Reload();
    }

    private void Reload()
    {
        // Non-double items are skipped, and only the newest MaxBuffer values survive Trim.
        _buffer.Clear();
        if (Samples is not null) foreach (var o in Samples) if (o is double d) _buffer.Add(d);
        Trim();
        InvalidateVisual();
    }

    private void OnCollectionChanged(object? s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Only Add appends. Remove is ignored, so the buffer keeps its own history, and any other
        // action, such as Reset or Replace, rebuilds from the collection.
        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.NewItems is not null)
        {
            foreach (var o in e.NewItems) if (o is double d) _buffer.Add(d);
            Trim();
            var now = DateTime.UtcNow;
            if (_lastSampleAt != DateTime.MinValue)
            {
                var dt = (now - _lastSampleAt).TotalMilliseconds;
                // Only gaps between 5 and 500 ms update the estimate, at 15% weight: a 33 ms
                // estimate and a 50 ms gap give 33×0.85+50×0.15 = 35.55 ms.
                if (dt > 5 && dt < 500) _sampleIntervalMs = _sampleIntervalMs * 0.85 + dt * 0.15;
            }
            _lastSampleAt = now;
            Hook();
        }
        else if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Remove) Reload();
    }

    private void Trim() { if (_buffer.Count > MaxBuffer) _buffer.RemoveRange(0, _buffer.Count - MaxBuffer); }

    private void Hook()
    {
        if (_renderingHooked) return;
        CompositionTarget.Rendering += OnRendering;
        _renderingHooked = true;
    }

    private void Unhook()
    {
        if (!_renderingHooked) return;
        CompositionTarget.Rendering -= OnRendering;
        _renderingHooked = false;
    }

    private void OnRendering(object? sender, EventArgs e)
    {
        // After 600 ms without a sample the hook is removed, but this frame still redraws once
        // more.
        if ((DateTime.UtcNow - _lastSampleAt).TotalMilliseconds > 600) Unhook();
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        var w = ActualWidth;
        var h = ActualHeight;
        if (w <= 0 || h <= 0) return;

        // Filling the full bounds with a transparent brush makes the whole area take hit tests.
        dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, w, h));

        int windowSize = Math.Max(30, WindowSize);
        // One sample beyond the window keeps the left edge covered while the line slides by frac.
        int count = Math.Min(_buffer.Count, windowSize + 1);
        int start = _buffer.Count - count;
        double peak = 0;
        for (int i = start; i < _buffer.Count; i++) peak = Math.Max(peak, _buffer[i]);
        // The target top is 1.25× the visible peak, rounded up to a multiple of 5, with a floor of
        // 20: a peak of 18 gives 22.5 → 25, and a peak of 10 gives 12.5 → 15 → 20.
        double targetMax = Math.Max(20, Math.Ceiling(peak * 1.25 / 5.0) * 5.0);
        // Each render moves 12% of the way toward the target and snaps once within 0.05, so the
        // axis glides rather than jumps; it only advances while frames are being drawn.
        _yMax += (targetMax - _yMax) * 0.12;
        if (Math.Abs(targetMax - _yMax) < 0.05) _yMax = targetMax;

        // Reserve room on the right for the FPS threshold labels.
        const double rightGutter = 40.0;
        const double topPad = 8.0, bottomPad = 6.0;
        double plotW = w - 0 - rightGutter;
        double plotH = h - topPad - bottomPad;
        // Maps milliseconds to a y coordinate, with 0 at the plot bottom; values may reach 1.05×
        // the top, drawing slightly into the top padding before being clamped.
        double Y(double ms) => topPad + plotH - (Math.Clamp(ms / _yMax, 0, 1.05) * plotH);

        if (plotW <= 10 || plotH <= 10) return;

        // Grid + right-side fps labels at 240 / 144 / 60 / 30 — skip thresholds clearly above the current top.
        foreach (var (ms, label) in new[] { (4.17, "240"), (6.94, "144"), (16.67, "60"), (33.3, "30") })
        {
            // Thresholds above 98% of the axis top are skipped so labels are not drawn at
            // the edge.
            if (ms > _yMax * 0.98) continue;
            // Rounding and adding 0.5 puts the 1-unit grid line on a half coordinate, so it lands
            // on pixel centres at 96 DPI.
            double ys = Math.Round(Y(ms)) + 0.5;
            dc.DrawLine(GridPen, new Point(0, ys), new Point(plotW, ys));
            var ft = new FormattedText(label + " fps", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, LabelFace, 10, LabelBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(ft, new Point(plotW + 6, ys - ft.Height / 2));
        }

        if (count < 2) return;

        // frac is the share of the expected interval that has passed since the last sample: 16.5
        // ms after a sample with a 33 ms interval gives 0.5, shifting every point half a step
        // left. It is 0 once unhooked, so the line comes to rest.
        double frac = _renderingHooked
            ? Math.Clamp((DateTime.UtcNow - _lastSampleAt).TotalMilliseconds / Math.Max(1, _sampleIntervalMs), 0, 1)
            : 0;
        double step = plotW / windowSize;
        // The newest point sits at the right edge of the plot and older ones step left; with count
        // = WindowSize+1, the oldest lands at −frac×step, just outside the clip.
        double X(int i) => 0 + plotW - ((count - 1 - i) + frac) * step;

        var lineGeo = new StreamGeometry();
        using (var ctx = lineGeo.Open())
        {
            ctx.BeginFigure(new Point(X(0), Y(_buffer[start])), isFilled: false, isClosed: false);
            for (int i = 1; i < count; i++) ctx.LineTo(new Point(X(i), Y(_buffer[start + i])), isStroked: true, isSmoothJoin: true);
        }
        lineGeo.Freeze();

        var areaGeo = new StreamGeometry();
        using (var ctx = areaGeo.Open())
        {
            // The area begins and ends on the plot baseline beneath the first and last points, so
            // the closed figure fills down to the bottom.
            ctx.BeginFigure(new Point(X(0), topPad + plotH), isFilled: true, isClosed: true);
            for (int i = 0; i < count; i++) ctx.LineTo(new Point(X(i), Y(_buffer[start + i])), isStroked: true, isSmoothJoin: false);
            ctx.LineTo(new Point(X(count - 1), topPad + plotH), isStroked: true, isSmoothJoin: false);
        }
        areaGeo.Freeze();

        // Clipping to the plot width keeps the sliding line, glow and end dot out of the label
        // gutter.
        dc.PushClip(new RectangleGeometry(new Rect(0, 0, plotW, h)));
        dc.DrawGeometry(AreaBrush, null, areaGeo);
        dc.DrawGeometry(null, GlowPen, lineGeo);
        dc.DrawGeometry(null, LinePen, lineGeo);

        double endX = X(count - 1);
        Point endDot = new Point(endX, Y(_buffer[^1]));
        dc.DrawEllipse(Brushes.White, null, endDot, 3, 3);
        dc.Pop();
    }
}
