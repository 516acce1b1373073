/*
 * One-way binding converter that is true when the bound value is Status.Pending or
 * Status.Processing, and false for every other value, null included.
 */
using Avalonia.Data.Converters;
using AlbeMex.Models;
using System;
using System.Globalization;

namespace AlbeMex.Converters;

public class IsStatusEqualToPendingOrProcessingConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is Status.Pending or Status.Processing;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
