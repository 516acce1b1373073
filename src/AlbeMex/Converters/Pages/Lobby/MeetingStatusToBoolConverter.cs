/*
 * One-way converter that is true only for Status.Finished; every other Status and any non-Status
 * value, null included, gives false.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Models;

namespace AlbeMex.Converters.Pages.Lobby {
    public class MeetingStatusToBoolConverter : IValueConverter {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            return value is Status.Finished;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
