/*
 * Renders a rounded status chip whose tint, glyph, text and glow follow IsReady and Label. Apply
 * rebuilds all of these from the current values. It animates only when IsReady changes on a loaded
 * badge and on each Loaded, and never in the checking (null) state. The animation fades the glow
 * in and gives the chip a short scale pop about its centre.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace AlsaLia.App.Controls;

// Glowing status chip. Three states:
//   true  → ready     (success palette + check mark glyph)
//   false → not ready (warning palette + warning glyph)
//   null  → checking  (muted palette + info glyph)
public class HealthBadge : Border
{
    public static readonly DependencyProperty IsReadyProperty =
        DependencyProperty.Register(nameof(IsReady), typeof(bool?), typeof(HealthBadge), new PropertyMetadata(null, OnChanged));
    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(nameof(Label), typeof(string), typeof(HealthBadge), new PropertyMetadata("", OnChanged));

    private readonly TextBlock _icon;
    private readonly TextBlock _text;          // "LABEL READY" / "LABEL NOT READY" / "LABEL …"
    private readonly DropShadowEffect _glow;
    private readonly ScaleTransform _scale = new(1, 1);

    public bool? IsReady
    {
        get => (bool?)GetValue(IsReadyProperty);
        set => SetValue(IsReadyProperty, value);
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    private static readonly Color Success = Color.FromRgb(0x22, 0xE3, 0x9A);
    private static readonly Color Warning = Color.FromRgb(0xFF, 0xB0, 0x20);
    private static readonly Color Muted = Color.FromRgb(0x8A, 0x93, 0xA6);

    public HealthBadge()
    {
        CornerRadius = new CornerRadius(8);
        BorderThickness = new Thickness(1);
        Padding = new Thickness(11, 6, 12, 6);
        SnapsToDevicePixels = true;
        RenderTransformOrigin = new Point(0.5, 0.5);
        RenderTransform = _scale;

        _glow = new DropShadowEffect { ShadowDepth = 0, BlurRadius = 18, Opacity = 0, Color = Success };
        Effect = _glow;

        _icon = new TextBlock { FontSize = 12, Margin = new Thickness(0, 1, 7, 0), VerticalAlignment = VerticalAlignment.Center };
        // The fonts are resource references, so they follow whatever IconFont and HeadingFont
        // resolve to in the tree.
        _icon.SetResourceReference(TextBlock.FontFamilyProperty, "IconFont");

        _text = new TextBlock { FontSize = 11.5, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        _text.SetResourceReference(TextBlock.FontFamilyProperty, "HeadingFont");

        var row = new StackPanel { Orientation = Orientation.Horizontal };
        row.Children.Add(_icon);
        row.Children.Add(_text);
        Child = row;

        // Each load reapplies with animation, so a ready or not-ready badge pops whenever it
        // enters the tree.
        Loaded += (_, _) => Apply(true);
    }

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var self = (HealthBadge)d;
        // Label changes, and any change before loading, only redraw without motion.
        self.Apply(self.IsLoaded && e.Property == IsReadyProperty);
    }

    private void Apply(bool animate)
    {
        var accent = IsReady is true ? Success : IsReady is false ? Warning : Muted;

        // Fill and border are the accent at alpha 28 and 85 out of 255, giving a faint tint and a
        // stronger edge.
        Background = Frozen(Color.FromArgb(28, accent.R, accent.G, accent.B));
        BorderBrush = Frozen(Color.FromArgb(85, accent.R, accent.G, accent.B));
        var on = Frozen(accent);
        _icon.Foreground = on;
        _text.Foreground = on;

        _icon.Text = IsReady is true ? "\uE73E" : IsReady is false ? "\uE7BA" : "\uE946";
        // A null Label counts as empty; the uppercased text is placed into the localized
        // templates.
        var label = (Label ?? "").ToUpperInvariant();
        _text.Text = IsReady is true ? Localization.Loc.F("{0} READY", label)
                  : IsReady is false ? Localization.Loc.F("{0} NOT READY", label)
                  : label + " …";

        _glow.Color = accent;
        // Only the ready state glows; not ready animates the glow from 0 to 0, so it still gets
        // the pop but no glow.
        double targetGlow = IsReady == true ? 0.55 : 0;
        if (!animate || !Infrastructure.Motion.Enabled || IsReady is null)
        {
            // The running animation is cleared first, because an animated value would otherwise
            // override the local Opacity.
            _glow.BeginAnimation(DropShadowEffect.OpacityProperty, null);
            _glow.Opacity = targetGlow;
            return;
        }

        _glow.BeginAnimation(DropShadowEffect.OpacityProperty,
            Infrastructure.Motion.FromTo(0, targetGlow, 900, Infrastructure.Motion.EaseOut, 250));
        // Brief pop when the state settles to ready or not ready.
        var scaleAnim = new DoubleAnimationUsingKeyFrames
        {
            BeginTime = TimeSpan.FromMilliseconds(250),
        };
        // After the 250 ms delay, the scale starts at 0.86, overshoots to 1.06 at 220 ms and
        // settles at 1.0 at 420 ms.
        scaleAnim.KeyFrames.Add(new EasingDoubleKeyFrame(0.86, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        scaleAnim.KeyFrames.Add(new EasingDoubleKeyFrame(1.06, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(220)), Infrastructure.Motion.EaseOut));
        scaleAnim.KeyFrames.Add(new EasingDoubleKeyFrame(1.0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(420)), Infrastructure.Motion.EaseOut));
        // One animation drives both axes, so the chip scales uniformly.
        _scale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
        _scale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim);
    }

    private static SolidColorBrush Frozen(Color c)
    {
        var b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }
}
