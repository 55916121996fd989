/*
 * Shows a number that eases toward its target. Setting Value starts a DoubleAnimation on
 * DisplayValue, and every change of DisplayValue, Decimals, Kind, Suffix or IsEmpty rebuilds Text.
 * Before the control is loaded, a Value change only refreshes the text, and the Loaded handler
 * then counts up from 0 to the current Value. DurationMs has no change callback, so a new duration
 * takes effect only on the next animation.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using AlsaLia.App.Infrastructure;

namespace AlsaLia.App.Controls;

// Text element that displays a number eased from its previous value to a new Value.
// Uses HandoffBehavior.SnapshotAndReplace so re-Value during animation is smooth.
public class CountUpText : TextBlock
{
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(double), typeof(CountUpText),
            new PropertyMetadata(0.0, OnValueChanged));

    public static readonly DependencyProperty DisplayValueProperty =
        DependencyProperty.Register(nameof(DisplayValue), typeof(double), typeof(CountUpText),
            new PropertyMetadata(0.0, OnDisplayChanged));

    public static readonly DependencyProperty DecimalsProperty =
        DependencyProperty.Register(nameof(Decimals), typeof(int), typeof(CountUpText),
            new PropertyMetadata(0, OnDisplayChanged));

    public static readonly DependencyProperty KindProperty =
        DependencyProperty.Register(nameof(Kind), typeof(CountUpFormat), typeof(CountUpText),
            new PropertyMetadata(CountUpFormat.Number, OnDisplayChanged));

    public static readonly DependencyProperty SuffixProperty =
        DependencyProperty.Register(nameof(Suffix), typeof(string), typeof(CountUpText),
            new PropertyMetadata("", OnDisplayChanged));

    public static readonly DependencyProperty DurationMsProperty =
        DependencyProperty.Register(nameof(DurationMs), typeof(double), typeof(CountUpText),
            new PropertyMetadata(900.0));

    public static readonly DependencyProperty IsEmptyProperty =
        DependencyProperty.Register(nameof(IsEmpty), typeof(bool), typeof(CountUpText),
            new PropertyMetadata(false, OnDisplayChanged));

    public CountUpText()
    {
        // Loaded fires on each entry into the tree, so each entry restarts the count from zero.
        Loaded += (_, _) => Animate(0, Value);
        UpdateText();
    }

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public double DisplayValue
    {
        get => (double)GetValue(DisplayValueProperty);
        set => SetValue(DisplayValueProperty, value);
    }

    public int Decimals
    {
        get => (int)GetValue(DecimalsProperty);
        set => SetValue(DecimalsProperty, value);
    }

    public CountUpFormat Kind
    {
        get => (CountUpFormat)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    public string Suffix
    {
        get => (string)GetValue(SuffixProperty);
        set => SetValue(SuffixProperty, value);
    }

    public double DurationMs
    {
        get => (double)GetValue(DurationMsProperty);
        set => SetValue(DurationMsProperty, value);
    }

    public bool IsEmpty
    {
        get => (bool)GetValue(IsEmptyProperty);
        set => SetValue(IsEmptyProperty, value);
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var self = (CountUpText)d;
        // Animating from the current DisplayValue rather than the old Value lets a new target pick
        // up from whatever number is on screen mid-flight.
        if (self.IsLoaded) self.Animate(self.DisplayValue, (double)e.NewValue);
        else self.UpdateText();
    }

    private void Animate(double from, double to)
    {
        // NaN and infinite targets become 0, so both the animation and the formatting always get a
        // finite number.
        if (double.IsNaN(to) || double.IsInfinity(to)) to = 0.0;
        if (!Motion.Enabled)
        {
            // An active animation outranks a local value, so it is cleared first; otherwise the
            // assignment below would not show.
            BeginAnimation(DisplayValueProperty, null);
            DisplayValue = to;
            return;
        }
        var anim = new DoubleAnimation(from, to, Motion.Ms(DurationMs))
        {
            EasingFunction = Motion.EaseOutStrong,
        };
        BeginAnimation(DisplayValueProperty, anim, HandoffBehavior.SnapshotAndReplace);
    }

    private static void OnDisplayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((CountUpText)d).UpdateText();

    private void UpdateText()
    {
        // Empty wins over every format and also drops the suffix.
        if (IsEmpty) { Text = "—"; return; }

        var v = DisplayValue;
        var ci = CultureInfo.CurrentCulture;
        // Bytes clamps negatives to 0 and truncates to whole bytes. Percent uses fixed-point, and
        // SignedPercent adds '+' only above zero because negatives already carry a minus: 12.34
        // with Decimals 1 gives "+12.3%" in a culture that uses '.'. The default case uses N,
        // which adds group separators, so 1234.4 with Decimals 0 gives "1,234" in en-US.
        string txt = Kind switch
        {
            CountUpFormat.Bytes         => Infrastructure.Formatting.Bytes((long)Math.Max(0, v)),
            CountUpFormat.Percent       => v.ToString("F" + Decimals, ci) + "%",
            CountUpFormat.SignedPercent => (v > 0 ? "+" : "") + v.ToString("F" + Decimals, ci) + "%",
            _                           => v.ToString("N" + Decimals, ci),
        };
        // The suffix is appended after every format, including after the percent sign.
        Text = txt + Suffix;
    }
}
