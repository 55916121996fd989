/*
 * Compares a bound value with the parameter by their ToString text, ignoring case; ConvertBack
 * returns the parameter parsed as an int when the value is true, and Binding.DoNothing otherwise.
 */
using System.Globalization;
using System.Windows.Data;

namespace AlsaLia.App.Converters;

public sealed class EqualsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        string.Equals(value?.ToString(), parameter?.ToString(), StringComparison.OrdinalIgnoreCase);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is true && parameter is string s && int.TryParse(s, out var i) ? i : Binding.DoNothing;
}
