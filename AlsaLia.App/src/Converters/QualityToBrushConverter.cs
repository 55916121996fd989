/*
 * Picks a theme brush for a Quality: Good, Okay and Bad map to Success, Warning and Danger, and
 * anything else maps to Accent or Text. The exact parameter "soft" switches to the SoftBrush
 * variant, so Okay gives WarningSoftBrush.
 */
using System.Globalization;
using System.Windows.Data;
using AlsaLia.App.ViewModels;

namespace AlsaLia.App.Converters;

public sealed class QualityToBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var soft = parameter is string s && s == "soft";
        var key = value is Quality q ? q switch
        {
            Quality.Good => "Success",
            Quality.Okay => "Warning",
            Quality.Bad  => "Danger",
            _            => soft ? "Accent" : "Text"
        } : soft ? "Accent" : "Text";
        return ThemeBrushes.Get(key + (soft ? "SoftBrush" : "Brush"));
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}
