namespace AlsaLia.App.Infrastructure;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

/// <summary>
/// A small motion library, all in code — no external animation dependency.
/// Purposeful, short and reduced-motion aware.
/// </summary>
public static class Motion
{
    // ---- motion tokens --------------------------------------------------
    public static readonly IEasingFunction EaseOut = Freeze(new CubicEase { EasingMode = EasingMode.EaseOut });
    public static readonly IEasingFunction EaseOutStrong = Freeze(new QuinticEase { EasingMode = EasingMode.EaseOut });
    public static readonly IEasingFunction EaseInOut = Freeze(new CubicEase { EasingMode = EasingMode.EaseInOut });

    /// <summary>False when the user asked for reduced motion — then durations and delays go to 0.</summary>
    public static bool Enabled => SystemParameters.ClientAreaAnimation;

    /// <summary>
    /// Frozen easing instances can be shared by every animation, and across threads.
    /// </summary>
    private static IEasingFunction Freeze(EasingFunctionBase e) { e.Freeze(); return e; }

    /// <summary>
    /// With reduced motion the duration is zero, so the animation lands on its end value at once.
    /// </summary>
    public static Duration Ms(double ms) => new(TimeSpan.FromMilliseconds(Enabled ? ms : 0));

    public static DoubleAnimation To(double to, double ms, IEasingFunction? ease = null, double delayMs = 0) => new()
    {
        To = to,
        Duration = Ms(ms),
        EasingFunction = ease ?? EaseOut,
        BeginTime = TimeSpan.FromMilliseconds(Enabled ? delayMs : 0)
    };

    public static DoubleAnimation FromTo(double from, double to, double ms, IEasingFunction? ease = null, double delayMs = 0) => new()
    {
        From = from,
        To = to,
        Duration = Ms(ms),
        EasingFunction = ease ?? EaseOut,
        BeginTime = TimeSpan.FromMilliseconds(Enabled ? delayMs : 0),
        FillBehavior = FillBehavior.HoldEnd
    };

    /// <summary>Fluent-style entrance: 12 px rise + fade, decelerated. Keeps the final layout intact.</summary>
    public static void PlayEnter(UIElement element, double offsetY = 12, double ms = 280, double delayMs = 0)
    {
        // A frozen transform can't be animated. Any other RenderTransform already on the element
        // is replaced.
        if (element.RenderTransform is not TranslateTransform tt || tt.IsFrozen)
        {
            tt = new TranslateTransform();
            element.RenderTransform = tt;
        }

        if (!Enabled)
        {
            // Clearing the animations drops any held values, so the local values set next take
            // effect.
            element.BeginAnimation(UIElement.OpacityProperty, null);
            tt.BeginAnimation(TranslateTransform.YProperty, null);
            element.Opacity = 1;
            tt.Y = 0;
            return;
        }

        // The local value is set first so the element stays hidden during delayMs, before the
        // fade's clock starts.
        element.Opacity = 0;
        var fade = FromTo(0, 1, ms, EaseOut, delayMs);
        fade.FillBehavior = FillBehavior.Stop; // ends, then cedes to the local value
        // With FillBehavior.Stop the animated value is released at the end; writing the local
        // value avoids a flash back to the previous base.
        fade.Completed += (_, _) => element.Opacity = 1;

        var slide = FromTo(offsetY, 0, ms, EaseOutStrong, delayMs);
        slide.FillBehavior = FillBehavior.Stop;
        slide.Completed += (_, _) => tt.Y = 0;

        // Y's base is already 0, so the element sits in its final place and is hidden only by the
        // fade.
        tt.Y = 0;
        element.BeginAnimation(UIElement.OpacityProperty, fade);
        tt.BeginAnimation(TranslateTransform.YProperty, slide);
    }

    // ---- Motion.Enter attached property ----------------------------------------------------

    public static readonly DependencyProperty EnterProperty =
        DependencyProperty.RegisterAttached("Enter", typeof(bool), typeof(Motion),
            new PropertyMetadata(false, OnEnterChanged));

    /// <summary>
    /// Extra delay added before any stagger.
    /// </summary>
    public static readonly DependencyProperty DelayMsProperty =
        DependencyProperty.RegisterAttached("DelayMs", typeof(double), typeof(Motion), new PropertyMetadata(0.0));

    /// <summary>
    /// Per-item delay for elements inside an ItemsControl.
    /// </summary>
    public static readonly DependencyProperty StaggerMsProperty =
        DependencyProperty.RegisterAttached("StaggerMs", typeof(double), typeof(Motion), new PropertyMetadata(45.0));

    public static readonly DependencyProperty OffsetYProperty =
        DependencyProperty.RegisterAttached("OffsetY", typeof(double), typeof(Motion), new PropertyMetadata(12.0));

    public static bool GetEnter(DependencyObject d) => (bool)d.GetValue(EnterProperty);
    public static void SetEnter(DependencyObject d, bool v) => d.SetValue(EnterProperty, v);
    public static double GetDelayMs(DependencyObject d) => (double)d.GetValue(DelayMsProperty);
    public static void SetDelayMs(DependencyObject d, double v) => d.SetValue(DelayMsProperty, v);
    public static double GetStaggerMs(DependencyObject d) => (double)d.GetValue(StaggerMsProperty);
    public static void SetStaggerMs(DependencyObject d, double v) => d.SetValue(StaggerMsProperty, v);
    public static double GetOffsetY(DependencyObject d) => (double)d.GetValue(OffsetYProperty);
    public static void SetOffsetY(DependencyObject d, double v) => d.SetValue(OffsetYProperty, v);

    private static void OnEnterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement fe) return;
        // Detach first: otherwise the handler would remain attached if the flag is left
        // at false → it would fire again on every subsequent Load of the element.
        fe.Loaded -= OnEnterLoaded;
        if ((bool)e.NewValue)
        {
            // Hide from frame zero, so the first paint doesn't show the element before the motion.
            if (Enabled) fe.Opacity = 0;
            // Subscribing on Loaded means the index and layout are known when the entrance plays.
            fe.Loaded += OnEnterLoaded;
        }
    }

    private static void OnEnterLoaded(object sender, RoutedEventArgs e)
    {
        var fe = (FrameworkElement)sender;
        fe.Loaded -= OnEnterLoaded; // only the first time; re-entering is not replayed
        // Stagger is capped at 14 items. With the defaults, index 20 waits 14 × 45 = 630 ms plus
        // DelayMs.
        double delay = GetDelayMs(fe) + Math.Min(FindItemIndex(fe), 14) * GetStaggerMs(fe);
        PlayEnter(fe, GetOffsetY(fe), 320, delay);
    }

    /// <summary>Index of the element in its ItemsControl container (searched up to 8 levels), or 0 if there is none.</summary>
    private static int FindItemIndex(DependencyObject element)
    {
        int depth = 0;
        // The element itself is tested first, then at most seven ancestors.
        for (var cur = element; cur is not null && depth < 8; cur = VisualTreeHelper.GetParent(cur), depth++)
        {
            if (ItemsControl.ItemsControlFromItemContainer(cur) is { } ic)
            {
                int i = ic.ItemContainerGenerator.IndexFromContainer(cur);
                // IndexFromContainer returns -1 when the generator doesn't know the container;
                // that is treated as 0.
                return i >= 0 ? i : 0;
            }
        }
        return 0;
    }

    // ---- Motion.Reveal attached property (collapse / expand content) --------------------------

    /// <summary>
    /// Animates the height of collapsible content (an expander panel, the "more evidence",
    /// "show all" blocks). It drives MaxHeight instead of Height, so the final layout stays intact.
    /// </summary>
    public static readonly DependencyProperty RevealProperty =
        DependencyProperty.RegisterAttached("Reveal", typeof(bool), typeof(Motion),
            new PropertyMetadata(true, OnRevealChanged));

    public static bool GetReveal(DependencyObject d) => (bool)d.GetValue(RevealProperty);
    public static void SetReveal(DependencyObject d, bool v) => d.SetValue(RevealProperty, v);

    private static void OnRevealChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement fe) return;
        bool expand = (bool)e.NewValue;

        // Ensure a translate for the slide (when the element has no RenderTransform).
        fe.ClipToBounds = true;
        var tt = fe.RenderTransform as TranslateTransform;
        if (tt is null || tt.IsFrozen) { tt = new TranslateTransform(); fe.RenderTransform = tt; }

        // Only animate if the element is loaded and motion is enabled.
        if (!fe.IsLoaded || !Enabled)
        {
            Static(expand);
            return;
        }

        if (expand)
        {
            // Visible and unanimated first, so Measure below sees the element in layout with a
            // clean base.
            Static(true); // visible; the animation drives MaxHeight/Opacity/Y

            var parent = VisualTreeHelper.GetParent(fe) as UIElement;
            double w = parent?.RenderSize.Width ?? 0;
            // Without a laid-out parent there's no width to measure against, and the element
            // simply stays expanded.
            if (w <= 0) return;
            fe.Measure(new Size(w, double.PositiveInfinity));
            // DesiredSize includes the margin, but MaxHeight limits the element without it.
            // Example: desired 120 with margins 8 + 4 gives 108.
            double target = Math.Max(0, fe.DesiredSize.Height - fe.Margin.Top - fe.Margin.Bottom);
            if (target <= 0) return;

            fe.MaxHeight = 0;
            fe.Opacity = 0;
            var hAnim = FromTo(0, target, 300, EaseOutStrong);
            hAnim.FillBehavior = FillBehavior.Stop;
            // The GetReveal check stops a late Completed from reopening an element that was
            // collapsed meanwhile.
            hAnim.Completed += (_, _) => { if (GetReveal(fe)) fe.MaxHeight = double.PositiveInfinity; }; // resolvable again afterwards
            var fade = FromTo(0, 1, 260, EaseOut, delayMs: 60);
            fade.FillBehavior = FillBehavior.Stop;
            fade.Completed += (_, _) => { if (GetReveal(fe)) fe.Opacity = 1; };
            var slide = FromTo(-8, 0, 320, EaseOutStrong);
            slide.FillBehavior = FillBehavior.Stop;
            fe.BeginAnimation(FrameworkElement.MaxHeightProperty, hAnim);
            fe.BeginAnimation(UIElement.OpacityProperty, fade);
            tt.BeginAnimation(TranslateTransform.YProperty, slide);
        }
        else
        {
            // Collapsing: if it is already hidden, just keep it hidden (no animation needed).
            if (fe.Visibility != Visibility.Visible) { Static(false); return; }

            // FromTo holds the end value, so the element stays at 0 height and opacity until
            // Completed switches to Collapsed.
            var hAnim = FromTo(fe.ActualHeight, 0, 220, EaseInOut);
            // Skipped if Reveal was set back to true before the collapse finished.
            hAnim.Completed += (_, _) => { if (!GetReveal(fe)) Static(false); };
            fe.BeginAnimation(FrameworkElement.MaxHeightProperty, hAnim);
            fe.BeginAnimation(UIElement.OpacityProperty, FromTo(fe.Opacity, 0, 160, EaseOut));
            // Y deliberately untouched, so it doesn't jump while collapsing.
        }

        void Static(bool visible)
        {
            fe.BeginAnimation(FrameworkElement.MaxHeightProperty, null);
            fe.BeginAnimation(UIElement.OpacityProperty, null);
            tt.BeginAnimation(TranslateTransform.YProperty, null);
            fe.MaxHeight = double.PositiveInfinity;
            fe.Opacity = 1;
            tt.Y = 0;
            // After a collapse the base values are reset too, so the next expand starts from full
            // opacity and no height limit.
            fe.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    // ---- Motion.SmoothValue attached property (value changes animate) -------------------------

    /// <summary>
    /// Animates the value of a RangeBase (a determinate ProgressBar) toward the target
    /// instead of jumping straight to it.
    /// </summary>
    public static readonly DependencyProperty SmoothValueProperty =
        DependencyProperty.RegisterAttached("SmoothValue", typeof(double), typeof(Motion),
            new PropertyMetadata(0.0, OnSmoothValueChanged));

    public static double GetSmoothValue(DependencyObject d) => (double)d.GetValue(SmoothValueProperty);
    public static void SetSmoothValue(DependencyObject d, double v) => d.SetValue(SmoothValueProperty, v);

    private static void OnSmoothValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RangeBase rb) return;
        double target = (double)e.NewValue;

        // If the value goes back or the motion is disabled: jump, and clear any running animation.
        if (target < rb.Value || !Enabled)
        {
            rb.BeginAnimation(RangeBase.ValueProperty, null);
            rb.Value = target;
            return;
        }
        // To has no From, and SnapshotAndReplace starts the new animation from the current
        // animated value. Rapid increases therefore continue smoothly.
        rb.BeginAnimation(RangeBase.ValueProperty, To(target, 300, EaseOut), HandoffBehavior.SnapshotAndReplace);
    }
}
