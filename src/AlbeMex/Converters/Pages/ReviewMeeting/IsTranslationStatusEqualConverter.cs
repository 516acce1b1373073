/*
 * Tells a binding whether the bound translation status matches the parameter.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.ViewModels.Pages.ReviewMeeting;

namespace AlbeMex.Converters.Pages.ReviewMeeting;

/// <summary>
/// True when the translation status equals the parameter.
/// </summary>
public class IsTranslationStatusEqualConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Enum Equals needs a boxed TranslationStatus of equal value; a string parameter or a null
        // or non-status value yields false.
        return value is TranslationStatus status && status.Equals(parameter);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
