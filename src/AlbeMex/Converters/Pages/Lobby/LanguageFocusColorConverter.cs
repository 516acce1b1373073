/*
 * One-way converter that colours a language entry PrimaryMain when it matches the language saved
 * in local storage, and GrayDarkTwo otherwise.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AlbeMex.Services;

namespace AlbeMex.Converters.Pages.Lobby {
    public class LanguageFocusColorConverter : IValueConverter {
        private readonly ILocalStorageService _localStorageService;

        /// <summary>
        /// The class has no parameterless constructor, so it must be built in code with the storage
        /// service.
        /// </summary>
        public LanguageFocusColorConverter(ILocalStorageService localStorageService) {
            _localStorageService = localStorageService;
        }

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            // The saved language is read on every conversion, and the match is exact and
            // case-sensitive.
            return value is string language && language == _localStorageService.Data.Language
                ? App.AppSettings.ThemeColor.PrimaryMain
                : App.AppSettings.ThemeColor.GrayDarkTwo;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
