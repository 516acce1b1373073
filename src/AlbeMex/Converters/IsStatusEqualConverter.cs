/*
 * One-way binding converter that is true only when the bound value and the parameter are both
 * Status values and are equal; a parameter of any other type gives false.
 */
using Avalonia.Data.Converters;
using AlbeMex.Models;
using System;
using System.Globalization;

namespace AlbeMex.Converters;

public class IsStatusEqualConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is Status status && parameter is Status target && status == target;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
