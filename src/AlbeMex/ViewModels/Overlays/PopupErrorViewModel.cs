/*
 * Carries an error message for display and a close command that runs the dismiss action supplied
 * by whoever created the popup.
 */
using ReactiveUI;
using System;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Overlays;

public class PopupErrorViewModel : ViewModelBase
{
    #region constructor

    public PopupErrorViewModel(string errorMessage, Action dismiss)
    {
        ErrorMessage = errorMessage;
        CloseCommand = ReactiveCommand.Create(dismiss);
    }

    #endregion constructor

    #region commands

    public string ErrorMessage { get; }

    public ICommand CloseCommand { get; }

    #endregion commands
}
