using System.Globalization;
using System.Windows.Data;

namespace AlsaLia.App.Converters;

// Converts a bound string (a game tip or a first-run finding) using Loc.T; parameter "upper" uppercases.
public sealed class LocPagesConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Non-string values are localized through their ToString text; a null value passes null to
        // Loc.T.
        var result = Localization.Loc.T(value as string ?? value?.ToString());
        // Uppercasing uses the current culture, so casing follows the user's language rather than
        // invariant rules.
        if (parameter is string s && s.Equals("upper", StringComparison.OrdinalIgnoreCase))
            result = result.ToUpper(CultureInfo.CurrentCulture);
        return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}
