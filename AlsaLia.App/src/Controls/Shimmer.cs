/*
 * Draws a rounded rectangle filled with BaseFill and lays a diagonal gradient band over it. The
 * band's relative translation is animated from −1.2 to 1.2 forever, so the highlight sweeps
 * across. The animation runs only while the element is loaded, visible and at least 2 wide, and
 * Motion.Enabled is true. Visibility, load, unload and width changes across that threshold
 * re-evaluate it. Changing HighlightColor rebuilds the gradient stops, while a new PeriodMs is
 * only picked up the next time the animation restarts.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using AlsaLia.App.Infrastructure;

namespace AlsaLia.App.Controls;

/// <summary>
/// Rounded fill with a highlight band that sweeps across it repeatedly.
/// </summary>
public class Shimmer : FrameworkElement
{
    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register(nameof(CornerRadius), typeof(double),
                                    typeof(Shimmer),
                                    new FrameworkPropertyMetadata(
                                        0.0, FrameworkPropertyMetadataOptions.AffectsRender));
    public double CornerRadius
    {
        get => (double)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }
    public static readonly DependencyProperty BaseFillProperty =
        DependencyProperty.Register(nameof(BaseFill), typeof(Brush), typeof(Shimmer),
                                    new FrameworkPropertyMetadata(
                                        null, FrameworkPropertyMetadataOptions.AffectsRender));
    public Brush? BaseFill
    {
        get => (Brush?)GetValue(BaseFillProperty);
        set => SetValue(BaseFillProperty, value);
    }

    /// <summary>Colour of the moving highlight band.</summary>
    public static readonly DependencyProperty HighlightColorProperty =
        DependencyProperty.Register(nameof(HighlightColor), typeof(Color), typeof(Shimmer),
                                    new PropertyMetadata(Color.FromArgb(0x30, 0xFF, 0xFF, 0xFF),
                                                          OnHighlightChanged));
    public Color HighlightColor
    {
        get => (Color)GetValue(HighlightColorProperty);
        set => SetValue(HighlightColorProperty, value);
    }

    /// <summary>Milliseconds for a full sweep.</summary>
    public static readonly DependencyProperty PeriodMsProperty =
        DependencyProperty.Register(nameof(PeriodMs), typeof(double), typeof(Shimmer),
                                    new PropertyMetadata(1400.0));
    public double PeriodMs
    {
        get => (double)GetValue(PeriodMsProperty);
        set => SetValue(PeriodMsProperty, value);
    }

    /// <summary>
    /// X is measured in element widths because the transform is relative. The base value −1 keeps
    /// the band out of view whenever no animation is applied.
    /// </summary>
    private readonly TranslateTransform _shift = new(-1, 0);
    private readonly LinearGradientBrush _band;

    public Shimmer()
    {
        // The element is purely decorative, so pointer input passes through to elements beneath
        // it.
        IsHitTestVisible = false;
        _band = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0.3),
            EndPoint = new Point(1, 0.7),
            RelativeTransform = _shift
        };
        BuildStops();

        IsVisibleChanged += (_, _) => UpdateAnimation();
        SizeChanged += (_, e) =>
        {
            // Only crossing the 2-unit width threshold matters; restarting on every resize would
            // reset the sweep.
            if (e.PreviousSize.Width < 2 != e.NewSize.Width < 2)
                UpdateAnimation();
        };
        Loaded += (_, _) => UpdateAnimation();
        // Removing the animation on unload stops its clock while the element is out of the tree.
        Unloaded += (_, _) => _shift.BeginAnimation(TranslateTransform.XProperty, null);
    }

    private static void OnHighlightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var self = (Shimmer)d;
        self.BuildStops();
        self.InvalidateVisual();
    }

    private void BuildStops()
    {
        // The same RGB at zero alpha makes the gradient fade only in opacity, rather than blending
        // toward transparent black.
        var transparent = Color.FromArgb(0, HighlightColor.R, HighlightColor.G, HighlightColor.B);
        _band.GradientStops = new GradientStopCollection
        {
            new(transparent, 0.30),
            new(HighlightColor, 0.50),
            new(transparent, 0.70)
        };
    }

    private void UpdateAnimation()
    {
        if (IsVisible && IsLoaded && Motion.Enabled && ActualWidth >= 2)
        {
            // The range extends past ±1 so the band, which spans offsets 0.30 to 0.70, fully
            // leaves the element at both ends. For example, at −1.2 it sits at −0.9 to −0.5.
            var anim = new DoubleAnimation(-1.2, 1.2, new Duration(TimeSpan.FromMilliseconds(PeriodMs)))
            {
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = Motion.EaseInOut
            };
            _shift.BeginAnimation(TranslateTransform.XProperty, anim);
        }
        else
        {
            _shift.BeginAnimation(TranslateTransform.XProperty, null);
        }
    }

    protected override void OnRender(DrawingContext dc)
    {
        var r = new Rect(RenderSize);
        if (r.Width <= 0 || r.Height <= 0) return;
        // The radius is clamped to half the shorter side: a 100x20 element with CornerRadius 30
        // draws with radius 10.
        var radius = Math.Min(CornerRadius, Math.Min(r.Width, r.Height) / 2);
        if (BaseFill is not null)
            dc.DrawRoundedRectangle(BaseFill, null, r, radius, radius);
        // The band is drawn after the base fill so it lies on top.
        dc.DrawRoundedRectangle(_band, null, r, radius, radius);
    }
}
