/*
 * Display-mode picker for the page: flyout buttons pass their bound DisplayMode to the view
 * model's ChangeDisplayModeCommand and close the flyout, while the flyout's open and close events
 * toggle a "flyout-open" class on its trigger button.
 */
using System;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using AlbeMex.ViewModels.Pages.Record;

namespace AlbeMex.Views.Pages.Record;

public partial class PageRecordFullScreenView : ReactiveUserControl<PageRecordViewModel>
{
    public PageRecordFullScreenView()
    {
        InitializeComponent();
    }

    private void OnDisplayModeSelected(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Any other sender, or a missing view model, changes nothing, but the flyout still closes.
        if (sender is Button button && button.DataContext is DisplayMode displayMode)
        {
            if (DataContext is PageRecordViewModel viewModel)
            {
                viewModel.ChangeDisplayModeCommand.Execute(displayMode);
            }
        }

        DisplayModeButton.Flyout?.Hide();
    }

    private void OnDisplayModeFlyoutOpened(object? sender, EventArgs e)
    {
        // Removed again on close, so styles can mark the button only while its flyout is showing.
        DisplayModeButton?.Classes.Add("flyout-open");
    }

    private void OnDisplayModeFlyoutClosed(object? sender, EventArgs e)
    {
        DisplayModeButton?.Classes.Remove("flyout-open");
    }
}
