/*
 * Holds the template editor popup's view model. Show creates a fresh one, and Dismiss clears it
 * along with every OnTemplateApplied subscriber, so listeners must subscribe again after each
 * Show.
 */
using System;
using AlbeMex.Models;
using ReactiveUI;

namespace AlbeMex.ViewModels.Overlays;

public class PopupTemplateEditorViewManager : ViewModelBase
{
    private PopupTemplateEditorViewModel _viewModel;
    public PopupTemplateEditorViewModel ViewModel
    {
        get => _viewModel;
        set => this.RaiseAndSetIfChanged(ref _viewModel, value);
    }

    public event Action<TemplateContent> OnTemplateApplied;

    public void ClickCloseCommand()
    {
        Dismiss();
    }
    
    public void Dismiss()
    {
        ViewModel = null;
        OnTemplateApplied = null;
    }

    public void Show(int? templateId, bool showFooter = false)
    {
        ViewModel = new PopupTemplateEditorViewModel(this, templateId, showFooter);
    }
    
    /// <summary>
    /// Notifies only the handlers added since the last Dismiss, and does nothing when there are
    /// none.
    /// </summary>
    public void InvokeOnTemplateApplied(TemplateContent template)
    {
        OnTemplateApplied?.Invoke(template);
    }
}
