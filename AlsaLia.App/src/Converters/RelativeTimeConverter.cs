/*
 * Formats a bound DateTimeOffset or DateTime with Formatting.Relative. A DateTime is wrapped in a
 * DateTimeOffset whose offset follows the DateTime's Kind, and any other value yields an empty
 * string.
 */
using System.Globalization;
using System.Windows.Data;

namespace AlsaLia.App.Converters;

public sealed class RelativeTimeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value switch
        {
            DateTimeOffset dto => Infrastructure.Formatting.Relative(dto),
            DateTime dt        => Infrastructure.Formatting.Relative(new DateTimeOffset(dt)),
            _                  => ""
        };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}
