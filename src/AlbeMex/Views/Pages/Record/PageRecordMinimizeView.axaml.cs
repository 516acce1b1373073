/*
 * Code-behind for a compact record view: pressing the pointer drags the hosting window, picking a
 * display mode passes it to the view model's command, and the flyout's open state is mirrored as a
 * style class.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using AlbeMex.ViewModels.Pages.Record;

namespace AlbeMex.Views.Pages.Record;

public partial class PageRecordMinimizeView : UserControl
{
    public PageRecordMinimizeView()
    {
        InitializeComponent();
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Dragging only happens when the visual root is a Window.
        if (this.GetVisualRoot() is Window window)
        {
            window.BeginMoveDrag(e);
        }
    }

    private void OnDisplayModeSelected(object? sender, RoutedEventArgs e)
    {
        // Each flyout button's DataContext holds its DisplayMode item; the command runs only when
        // all three type checks match.
        if (sender is Button button && button.DataContext is DisplayMode displayMode && this.DataContext is PageRecordViewModel viewModel)
        {
            viewModel.ChangeDisplayModeCommand.Execute(displayMode);
        }

        // The flyout closes even if those checks fail.
        DisplayModeButton.Flyout?.Hide();
    }

    private void OnDisplayModeFlyoutOpened(object? sender, System.EventArgs e)
    {
        // This class stays on the button only while the flyout is open.
        DisplayModeButton?.Classes.Add("flyout-open");
    }

    private void OnDisplayModeFlyoutClosed(object? sender, System.EventArgs e)
    {
        DisplayModeButton?.Classes.Remove("flyout-open");
    }
}
