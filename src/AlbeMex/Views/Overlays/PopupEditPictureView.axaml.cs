/*
 * Lets the user drag the edited image. A press records the pointer position relative to the
 * parent, each move while pressed adds the change to the view model's offsets, and a release ends
 * the drag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using AlbeMex.ViewModels.Overlays;

namespace AlbeMex.Views.Overlays;

public partial class PopupEditPictureView : UserControl
{
    private bool _isPressed;
    private Point _startPosition;
    
    public PopupEditPictureView()
    {
        InitializeComponent();
    }
    
    private void EditingImagePointerPressed(object? sender, PointerPressedEventArgs e)
    {
        _isPressed = true;
        _startPosition = e.GetPosition((Visual?)Parent);
    }
    
    private void EditingImagePointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _isPressed = false;
    }
    
    private void EditingImagePointerMoved(object? sender, PointerEventArgs e)
    {
        if (!_isPressed)
        {
            return;
        }

        if (Parent is null)
        {
            return;
        }

        var position = e.GetPosition((Visual?)Parent);

        var viewModel = (PopupEditPictureViewModel)DataContext!;
        viewModel.OffsetX += position.X - _startPosition.X;
        viewModel.OffsetY += position.Y - _startPosition.Y;

        // Moving the start point makes each event add only its own step: moves from X 0 to 5 and
        // then to 8 add 5 and then 3.
        _startPosition = position;
    }
}
