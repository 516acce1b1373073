/*
 * Shows the workspace whose alias matches the alias held in local storage in semibold, and every
 * other value in normal weight.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using AlbeMex.Services;

namespace AlbeMex.Converters.Pages.Lobby {
    public class WorkspaceFontWeightConverter : IValueConverter {
        private readonly ILocalStorageService _localStorageService;

        public WorkspaceFontWeightConverter(ILocalStorageService localStorageService) {
            _localStorageService = localStorageService;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The stored alias is read again on each conversion, so the result follows whatever
            // alias is stored when the binding re-evaluates.
            string currentWorkspaceAlias = _localStorageService.Data.WorkspaceAlias;

            if (value is string alias && alias == currentWorkspaceAlias) {
                return FontWeight.SemiBold;
            } else {
                // Non-string values and null also get Normal.
                return FontWeight.Normal;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
