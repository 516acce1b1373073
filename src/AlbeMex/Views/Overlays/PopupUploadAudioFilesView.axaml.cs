/*
 * Lets each meeting topic in the upload list be edited in place: pressing its read-only border
 * sets the item's IsEditing to true, and the text box losing focus or getting Enter sets it back
 * to false.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using AlbeMex.Models;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.Views.Overlays;

namespace AlbeMex.Views.Overlays;

public partial class PopupUploadAudioFilesView : UserControl
{
    public PopupUploadAudioFilesView()
    {
        BuildLayout();
    }

    private void OnReadonlyMeetingTopicPointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Expects the border's DataContext to be the row's UploadAudioFileModel; any other type
        // throws InvalidCastException.
        var model = (UploadAudioFileModel)((Border)sender).DataContext!;
        model.IsEditing = true;
    }

    private void OnEditableMeetingTopicLostFocus(object sender, RoutedEventArgs e)
    {
        var model = (UploadAudioFileModel)((TextBox)sender).DataContext!;
        model.IsEditing = false;
    }

    private void OnEditableMeetingTopicKeyDown(object sender, Avalonia.Input.KeyEventArgs e)
    {
        // Only Enter ends editing, and the event is not marked handled.
        if (e.Key == Avalonia.Input.Key.Enter)
        {
            var model = (UploadAudioFileModel)((TextBox)sender).DataContext!;
            model.IsEditing = false;
        }
    }
}
