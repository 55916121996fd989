/*
 * Value converters for XAML bindings turn bools, strings, ints, RiskLevel and FindingSeverity
 * values and byte counts into Visibility values, theme brushes, labels, Segoe Fluent glyphs and
 * size text. The brush converters build a resource key from a color name plus "Brush" or
 * "SoftBrush" and resolve it through ThemeBrushes, which falls back to gray. Options arrive as
 * string parameters such as "invert", "hidden" or "soft". Every converter except
 * InverseBoolConverter is one-way, because ConvertBack returns Binding.DoNothing and the source is
 * left unchanged.
 */
namespace AlsaLia.App.Converters;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using AlsaLia.App.Infrastructure;
using AlsaLia.Core.Abstractions;

/// <summary>bool → Visibility. Parameter "invert" / "hidden" (hidden instead of collapsed).</summary>
public sealed class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null or non-bool value counts as false, so an unset binding collapses the element
        // unless it is inverted.
        bool flag = value is bool b && b;
        var opt = parameter as string ?? "";
        // The options are matched by substring, so one parameter such as "invert,hidden" applies
        // both. Inversion runs before Hidden is chosen: with a value of true and "invert hidden",
        // the flag becomes false and the result is Hidden.
        if (opt.Contains("invert", StringComparison.OrdinalIgnoreCase)) flag = !flag;
        return flag ? Visibility.Visible
             : opt.Contains("hidden", StringComparison.OrdinalIgnoreCase) ? Visibility.Hidden : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

/// <summary>null / empty string / zero → Collapsed (inverted with "invert"). Useful for showing an error only when it actually exists.</summary>
public sealed class NullToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Only an int is tested numerically. Zero and negative ints count as absent, but a long or
    /// double zero falls to the default arm and counts as present.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        bool present = value switch
        {
            null => false,
            string s => s.Length > 0,
            int i => i > 0,
            _ => true
        };
        // The parameter must equal "invert" exactly, unlike the substring match in
        // BoolToVisibilityConverter. This converter never returns Hidden.
        if (parameter is string p && p.Equals("invert", StringComparison.OrdinalIgnoreCase)) present = !present;
        return present ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

/// <summary>bool → its inverse (for example, disabling the Back button while still scanning).</summary>
public sealed class InverseBoolConverter : IValueConverter
{
    /// <summary>
    /// Any non-bool value, including null, yields true, so a missing flag enables the target.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => !(value is bool b && b);
    /// <summary>
    /// The binding is two-way because negation is its own inverse.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => !(value is bool b && b);
}

/// <summary>Helper: reads a brush resource from the theme (falling back to a gray defined in code).</summary>
internal static class ThemeBrushes
{
    /// <summary>
    /// Gray is returned when there is no Application, when the key is missing, or when the resource
    /// is not a Brush.
    /// </summary>
    public static Brush Get(string key) =>
        Application.Current?.TryFindResource(key) as Brush ?? Brushes.Gray;
}

/// <summary>RiskLevel → solid or soft brush (by the parameter "soft").</summary>
public sealed class RiskToBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The parameter is compared exactly and case-sensitively, so "Soft" selects the solid
        // brush.
        bool soft = parameter as string == "soft";
        string key = value is RiskLevel r ? r switch
        {
            RiskLevel.Safe => "Success",
            RiskLevel.Advanced => "Warning",
            RiskLevel.Expert => "Danger",
            _ => "TextMuted"
        } : "TextMuted";
        // TextMuted never takes the soft suffix. Expert with "soft" resolves "DangerSoftBrush",
        // while an unknown level with "soft" still resolves "TextMutedBrush".
        return ThemeBrushes.Get(key + (soft && key != "TextMuted" ? "SoftBrush" : "Brush"));
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

/// <summary>RiskLevel → compact label (Safe/Advanced/Expert pills).</summary>
public sealed class RiskToTextConverter : IValueConverter
{
    /// <summary>
    /// An unknown level or a non-RiskLevel value yields an empty label.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is RiskLevel r ? r switch
        {
            RiskLevel.Safe => "SAFE",
            RiskLevel.Advanced => "ADVANCED",
            RiskLevel.Expert => "EXPERT",
            _ => ""
        } : "";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

/// <summary>FindingSeverity → solid or soft brush (by the parameter "soft").</summary>
public sealed class SeverityToBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        bool soft = parameter as string == "soft";
        string key = value is FindingSeverity s ? s switch
        {
            FindingSeverity.Good => "Success",
            FindingSeverity.Info => "Accent",
            FindingSeverity.Warning => "Warning",
            FindingSeverity.Critical => "Danger",
            _ => "Accent"
        } : "Accent";
        // Unlike the risk brushes, the fallback Accent also takes the suffix, so a non-severity
        // value with "soft" resolves "AccentSoftBrush".
        return ThemeBrushes.Get(key + (soft ? "SoftBrush" : "Brush"));
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

/// <summary>FindingSeverity → Segoe Fluent glyph.</summary>
public sealed class SeverityToGlyphConverter : IValueConverter
{
    /// <summary>
    /// Unrecognised or non-severity values reuse the Info glyph.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is FindingSeverity s ? s switch
        {
            FindingSeverity.Good => "\uE73E",  // CheckMark
            FindingSeverity.Info => "\uE946",     // Info
            FindingSeverity.Warning => "\uE7BA",  // Warning
            FindingSeverity.Critical => "\uEA39",    // ErrorBadge
            _ => "\uE946"
        } : "\uE946";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

/// <summary>long bytes → "512 MB".</summary>
public sealed class BytesToStringConverter : IValueConverter
{
    /// <summary>
    /// A double is truncated by the cast, so 536870912.7 becomes 536870912 and shows as "512 MB".
    /// Null and other types give an empty string.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value switch { long l => Formatting.Bytes(l), int i => Formatting.Bytes(i), double d => Formatting.Bytes((long)d), _ => "" };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}
