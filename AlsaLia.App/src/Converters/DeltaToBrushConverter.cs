/*
 * Maps a numeric delta to a theme brush: magnitudes under 0.5, and non-double inputs (read as 0),
 * get the muted text brush; other positive values get success and negative values get danger.
 */
using System.Globalization;
using System.Windows.Data;

namespace AlsaLia.App.Converters;

public sealed class DeltaToBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var v = value is double d ? d : 0.0;
        if (Math.Abs(v) < 0.5) return ThemeBrushes.Get("TextMutedBrush");
        return ThemeBrushes.Get(v > 0 ? "SuccessBrush" : "DangerBrush");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}
