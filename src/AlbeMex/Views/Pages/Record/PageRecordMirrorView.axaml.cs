/*
 * Lets the user pick a display mode from the flyout on DisplayModeButton, passes it to the view
 * model's command, and marks the button with a style class while the flyout is open.
 */
using Avalonia.ReactiveUI;
using AlbeMex.ViewModels.Pages.Record;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace AlbeMex.Views.Pages.Record;

public partial class PageRecordMirrorView : ReactiveUserControl<PageRecordViewModel>
{
    public PageRecordMirrorView()
    {
        this.InitializeComponent();
    }

    private void OnDisplayModeSelected(object sender, RoutedEventArgs e)
    {
        // Clicks from buttons not bound to a DisplayMode, or made without a PageRecordViewModel
        // context, run nothing but still close the flyout.
        if (sender is Button button && button.DataContext is DisplayMode mode)
        {
            if (this.DataContext is PageRecordViewModel vm)
            {
                vm.ChangeDisplayModeCommand.Execute(mode);
            }
        }
        // 选择后关闭 Flyout
        DisplayModeButton.Flyout?.Hide();
    }
    
    private void OnDisplayModeFlyoutOpened(object? sender, System.EventArgs e)
    {
        DisplayModeButton?.Classes.Add("flyout-open");
    }
    
    private void OnDisplayModeFlyoutClosed(object? sender, System.EventArgs e)
    {
        DisplayModeButton?.Classes.Remove("flyout-open");
    }
}
