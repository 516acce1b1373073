using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AlbeMex.Converters.Pages.Record;

/// <summary>
/// An enum value (or an enum type) → all values of that enum.
/// </summary>
public class EnumToValuesConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Takes either a current enum value or the enum Type itself. Any other input, including
        // null, gives null.
        return value switch
        {
            Enum enumValue => Enum.GetValues(enumValue.GetType()),
            Type { IsEnum: true } enumType => Enum.GetValues(enumType),
            _ => null
        };
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
