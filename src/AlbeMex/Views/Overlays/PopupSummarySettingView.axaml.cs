/*
 * Code-behind for a popup where the user picks a summary template and a summary language from two
 * flyout buttons. A click inside either flyout reads the chosen option from the clicked button's
 * DataContext, passes it to the view model in this control's DataContext, and closes that flyout.
 * The flyouts' open and close events add or remove a "flyout-open" style class on their owning
 * button.
 */
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using AlbeMex.Models;
using AlbeMex.ViewModels;
using AlbeMex.ViewModels.Overlays;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace AlbeMex.Views.Overlays
{
    public partial class PopupSummarySettingView : UserControl
    {
        public PopupSummarySettingView()
        {
            // Loads the XAML, which sets up the named buttons that the handlers below use.
            InitializeComponent();
        }

        private void OnTemplateSelected(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is TemplateOptionModel template)
            {
                if (DataContext is PopupSummarySettingViewModel vm)
                {
                    vm.SelectTemplateCommand(template);
                }
            }

            // Runs outside the type checks, so the flyout closes even when the sender or view
            // model does not match.
            SummaryTemplateButton.Flyout?.Hide();
        }

        private void OnClickAllTemplate(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is PopupSummarySettingViewModel vm)
            {
                vm.ShowTemplateEditorCommand();
            }

            SummaryTemplateButton.Flyout?.Hide();
        }

        private void OnLanguageSelected(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is LanguageOptionModel language)
            {
                if (DataContext is PopupSummarySettingViewModel vm)
                {
                    vm.SelectLanguageCommand(language);
                }
            }

            SummaryLanguageButton.Flyout?.Hide();
        }

        /// <summary>
        /// Pairs with the Closed handler below; if only this one is wired, the button keeps its
        /// open styling after the flyout closes.
        /// </summary>
        private void OnLanguageFlyoutOpened(object? sender, EventArgs e)
        {
            SummaryLanguageButton?.Classes.Add("flyout-open");
        }

        private void OnLanguageFlyoutClosed(object? sender, EventArgs e)
        {
            SummaryLanguageButton?.Classes.Remove("flyout-open");
        }

        private void OnTemplateFlyoutOpened(object? sender, EventArgs e)
        {
            SummaryTemplateButton?.Classes.Add("flyout-open");
        }

        private void OnTemplateFlyoutClosed(object? sender, EventArgs e)
        {
            SummaryTemplateButton?.Classes.Remove("flyout-open");
        }
    }
}
