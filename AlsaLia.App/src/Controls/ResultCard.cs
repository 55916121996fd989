/*
 * Fills a fixed 1200x630 card from a ResultCardData record and renders the same control off-screen
 * to an opaque bitmap for PNG export. Setting Data runs Apply, which formats the before and after
 * FPS values and the percentage deltas with the current culture. SetDelta picks the sign and
 * colour for each delta. RenderBitmap lays out a detached instance itself, and SavePng writes any
 * bitmap to a file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AlsaLia.App.Controls;

// The shareable result card: a fixed 1200x630 layout that is both the
// on-screen result view and, at 96 dpi, exactly the exported PNG. One
// control, two consumers - a separate drawing code path would drift
// from what the user actually saw and shared.
public sealed record ResultCardData(
    string Title,
    double BeforeAvgFps,
    double AfterAvgFps,
    double BeforeLowFps,
    double AfterLowFps,
    string Specs,
    DateTimeOffset Date,
    string Footer)
{
    /// <summary>
    /// Percent change relative to before: 120 to 150 gives 25. A before of zero or less yields 0
    /// rather than being divided by.
    /// </summary>
    public static double Delta(double before, double after) =>
        before <= 0 ? 0 : (after - before) / before * 100;
}

public partial class ResultCard : UserControl
{
    public const int PixelWidth = 1200;
    public const int PixelHeight = 630;

    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register(nameof(Data), typeof(ResultCardData),
            typeof(ResultCard),
            new PropertyMetadata(null, (d, _) => ((ResultCard)d).Apply()));

    public ResultCardData? Data
    {
        get => (ResultCardData?)GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    /// <summary>
    /// Frozen brushes are read-only, so every instance and thread can share them.
    /// </summary>
    private static readonly Brush Good = Frozen(Color.FromRgb(0x22, 0xE3, 0x9A));
    private static readonly Brush GoodSoft = Frozen(Color.FromArgb(0x1A, 0x22, 0xE3, 0x9A));
    private static readonly Brush Bad = Frozen(Color.FromRgb(0xFF, 0x4D, 0x6D));
    private static readonly Brush BadSoft = Frozen(Color.FromArgb(0x1A, 0xFF, 0x4D, 0x6D));
    private static readonly Brush Neutral = Frozen(Color.FromRgb(0x8A, 0x93, 0xA6));
    private static readonly Brush NeutralSoft = Frozen(Color.FromArgb(0x1A, 0x8A, 0x93, 0xA6));

    private static Brush Frozen(Color c)
    {
        var b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }

    public ResultCard()
    {
        InitializeComponent();
        // Data is still null here, so this returns early. Values arrive through the property
        // callback, including values set by object initialisers.
        Apply();
    }

    private void Apply()
    {
        // Setting Data back to null leaves the previous texts on screen.
        if (Data is not { } d) return;
        var culture = CultureInfo.CurrentCulture;

        TitleText.Text = d.Title;

        AvgBeforeText.Text = d.BeforeAvgFps.ToString("0", culture);
        AvgAfterText.Text = d.AfterAvgFps.ToString("0", culture);
        LowBeforeText.Text = d.BeforeLowFps.ToString("0", culture);
        LowAfterText.Text = d.AfterLowFps.ToString("0", culture);

        SetDelta(AvgDeltaText, AvgDeltaPill,
            ResultCardData.Delta(d.BeforeAvgFps, d.AfterAvgFps));
        SetDelta(LowDeltaText, LowDeltaPill,
            ResultCardData.Delta(d.BeforeLowFps, d.AfterLowFps));

        SpecsText.Text = d.Specs;
        DateText.Text = d.Date.LocalDateTime.ToString("D", culture);
        FooterText.Text = d.Footer;
    }

    private static void SetDelta(TextBlock text, Border pill, double pct)
    {
        var culture = CultureInfo.CurrentCulture;
        var sign = pct >= 0 ? "+" : "−";
        text.Text = $"{sign}{Math.Abs(pct).ToString("0.0", culture)}%";
        // Changes under half a percent in either direction are neutral grey. For example, 0.3
        // shows "+0.3%" in grey, and −2 shows "−2.0%" in red.
        var (fg, bg) = Math.Abs(pct) < 0.5
            ? (Neutral, NeutralSoft)
            : pct > 0 ? (Good, GoodSoft) : (Bad, BadSoft);
        text.Foreground = fg;
        pill.Background = bg;
    }

    // 96 dpi so one WPF device-independent pixel is one exported pixel:
    // the share card is 1200x630 regardless of the sharer's scaling.
    public static BitmapSource RenderBitmap(ResultCardData data)
    {
        var card = new ResultCard { Data = data };
        var size = new Size(PixelWidth, PixelHeight);
        // The card is never placed in a visual tree, so layout must be forced here; without it the
        // render would be empty.
        card.Measure(size);
        card.Arrange(new Rect(size));
        card.UpdateLayout();

        var target = new RenderTargetBitmap(
            PixelWidth, PixelHeight, 96, 96, PixelFormats.Pbgra32);
        target.Render(card);

        // Opaque output: the bitmap already has no transparency (the
        // panel paints its own background), drop the alpha channel.
        var opaque = new FormatConvertedBitmap(target, PixelFormats.Bgr24, null, 0);
        // Freezing lets the returned bitmap be used from other threads.
        opaque.Freeze();
        return opaque;
    }

    public static void SavePng(BitmapSource bitmap, string path)
    {
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        // FileMode.Create overwrites an existing file, and FileShare.None blocks other access
        // while writing.
        using var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
        encoder.Save(stream);
    }
}
