/*
 * Lets template section text boxes be edited in place: focusing a read-only box unlocks it, pauses
 * editor notifications and snapshots the section; losing focus relocks it, resumes notifications
 * and reports the change. Section toggle switches pass their state change to the editor view
 * model.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using AlbeMex.ViewModels.Overlays;

namespace AlbeMex.Views.Overlays;

public partial class PopupTemplateEditorView : UserControl
{
	#region Section Events
	private void SectionTextBox_OnGotFocus(object? sender, GotFocusEventArgs e)
	{
		// Only a read-only box starts an edit, so refocusing a box that is already unlocked keeps
		// the snapshot taken when editing began.
		if (sender is TextBox { IsReadOnly: true, DataContext: PopupTemplateSectionViewModel section } textBox
			&& DataContext is PopupTemplateEditorViewModel viewModel)
		{
			viewModel.IsNotificationEnabled = false;
			textBox.IsReadOnly = false;
			section.EditingSnapshot = section.ToRecord();
		}
	}

	private void SectionTitleBox_OnLostFocus(object? sender, RoutedEventArgs e)
	{
		if (sender is TextBox textBox && DataContext is PopupTemplateEditorViewModel viewModel)
		{
			textBox.IsReadOnly = true;
			viewModel.IsNotificationEnabled = true;
			viewModel.NotifySectionChanged();
		}
	}

	private void SectionContentBox_OnLostFocus(object? sender, RoutedEventArgs e)
	{
		if (sender is TextBox textBox && DataContext is PopupTemplateEditorViewModel viewModel)
		{
			textBox.IsReadOnly = true;
			viewModel.IsNotificationEnabled = true;
			viewModel.NotifySectionChanged();
		}
	}

	private void SectionToggleSwitch_OnIsCheckedChanged(object? sender, RoutedEventArgs e)
	{
		if (sender is ToggleSwitch { DataContext: PopupTemplateSectionViewModel section } toggleSwitch && DataContext is PopupTemplateEditorViewModel viewModel)
		{
			// IsChecked already holds the new state, so negating it gives the previous one, and a
			// null state counts as false.
			var oldState = !toggleSwitch.IsChecked ?? false;
			if (!section.IsSectionInitialized)
				return;
			// The switch is disabled before the toggle call, which is started without being
			// awaited.
			toggleSwitch.IsEnabled = false;
			_ = viewModel.ToggleSectionEnabled(section, oldState, !oldState);
		}
	}
	#endregion

	#region Drag Events
	private void OnDragHandlePointerPressed(object? sender, PointerPressedEventArgs e)
	{
	}
	#endregion
}
