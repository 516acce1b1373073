/*
 * Code-behind for the record-minutes popup that greys out combo-box items whose language option is
 * not selectable, and tags the language button with a style class while its flyout is open.
 */
using Avalonia.Controls;
using AlbeMex.ViewModels.Overlays;
using System;

namespace AlbeMex.Views.Overlays;

public partial class PopupRecordMinutesView : UserControl
{
    public PopupRecordMinutesView()
    {
        InitializeComponent();
        LangCombo.ContainerPrepared += LangCombo_ContainerPrepared;
    }

    private void LangCombo_ContainerPrepared(object? sender, ContainerPreparedEventArgs e)
    {
        if (e.Container is ComboBoxItem container &&
            DataContext is PopupRecordMinutesViewModel vm)
        {
            int index = e.Index;
            // Skips containers whose index falls outside the view model's option list, such as a
            // negative index.
            if (index >= 0 && index < vm.TargetLanguageOptions.Count)
            {
                container.IsEnabled = vm.TargetLanguageOptions[index].IsSelectable;
            }
        }
    }

    private void OnFlyoutOpened(object? sender, EventArgs e)
    {
        LanguageSelectButton.Classes.Add("flyout-open");
    }

    private void OnFlyoutClosed(object? sender, EventArgs e)
    {
        LanguageSelectButton.Classes.Remove("flyout-open");
    }
}
