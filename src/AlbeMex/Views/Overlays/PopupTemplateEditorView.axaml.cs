/*
 * Code-behind for a popup template editor: it passes focus, toggle and background-tap events from
 * the visual tree to PopupTemplateEditorViewModel and implements drag-to-reorder of section rows.
 * Focus handlers add or remove an "editing" class on the enclosing focus container and remember a
 * section title so that a blank title can be restored on blur. A drag starts on a handle press,
 * which snapshots each section container's bounds and transform, hooks move and release handlers
 * on the handle and captures the pointer. Moves translate the dragged row and shift the others to
 * preview the drop slot. Release either passes the source and target sections to MoveSection or
 * undoes the offsets.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.VisualTree;
using AlbeMex.ViewModels.Overlays;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AlbeMex.Views.Overlays;

public partial class PopupTemplateEditorView : UserControl
{
    /// <summary>
    /// Title captured by SectionTextBox_OnGotFocus and restored by SectionTitleBox_OnLostFocus when
    /// the edited title is left blank. It is shared by all section boxes, so it only ever holds the
    /// most recently focused section's title.
    /// </summary>
    private string prevSectionTitle = String.Empty;

    // Drag State
    private Point _dragStartPointerPosition;
    /// <summary>
    /// The ContentPresenter that wraps the dragged row. It is set only between a handle press and
    /// its release, and the move handler treats a null value as no drag in progress.
    /// </summary>
    private Control? _draggedItemContainer;
    private TranslateTransform? _dragTransform;
    /// <summary>
    /// Snapshot taken at press time, with one entry per panel child whose DataContext is a section.
    /// Index counts only those entries, so each entry's Index equals its position in this list.
    /// </summary>
    private List<ItemDragInfo> _dragItems = new();
    /// <summary>
    /// Index into _dragItems of the dragged row, or -1 when no drag is active.
    /// </summary>
    private int _draggedItemIndex = -1;
    /// <summary>
    /// Slot the row would land in if it were released now. It starts equal to _draggedItemIndex, so
    /// an immediate release requests no move.
    /// </summary>
    private int _currentDropIndex = -1;
    /// <summary>
    /// ZIndex saved before the dragged row is raised above its siblings; ResetDragState puts it
    /// back.
    /// </summary>
    private int _originalZIndex;

    private void OnBackgroundTapped(object? sender, RoutedEventArgs e)
    {
        // Reacts only when the tap hit this handler's own element directly, not when it bubbled up
        // from a child, so taps inside the popup content do not fire the background command.
        if (e.Source == sender)
        {
            if (this.DataContext is PopupTemplateEditorViewModel viewModel)
            {
                viewModel.ClickBackgroundCommand();
                e.Handled = true;
            }
        }
    }

    private void TitleBox_OnLostFocus(object? sender, RoutedEventArgs e)
    {
        var dataContext = this.DataContext;
        if (dataContext is PopupTemplateEditorViewModel viewModel)
        {
            // Fire-and-forget: the handler returns before OnTitleBoxBlur finishes, and the
            // returned task is not observed.
            Task.Run(async () => await viewModel.OnTitleBoxBlur());
        }
    }

    private void SectionContentBox_OnLostFocus(object? sender, RoutedEventArgs e)
    {
        // Clears the editing highlight before the data-context checks, so the highlight is removed
        // even when no view model is attached.
        UpdateContainerVisualState(sender, false);

        var dataContext = this.DataContext;
        if (dataContext is not PopupTemplateEditorViewModel viewModel) return;

        var textBox = sender as TextBox;
        if (textBox == null) return;
        // Switches from the view's DataContext to the text box's own, which is the section bound
        // to this row.
        dataContext = textBox.DataContext;

        if (dataContext is AlbeMex.Models.ResponseModels.SummaryCustomTemplateSection section)
        {
            Task.Run(async () => await viewModel.OnSectionContentBlur(section));
        }
    }

    private void SectionTitleBox_OnLostFocus(object? sender, RoutedEventArgs e)
    {
        UpdateContainerVisualState(sender, false);

        var dataContext = this.DataContext;
        if (dataContext is not PopupTemplateEditorViewModel viewModel) return;

        var textBox = sender as TextBox;
        if (textBox == null) return;
        dataContext = textBox.DataContext;

        if (dataContext is AlbeMex.Models.ResponseModels.SummaryCustomTemplateSection section)
        {
            // A blank or whitespace title is reverted to the value captured on focus, and no save
            // is sent. For example, focusing "Notes", erasing it and leaving the box restores
            // "Notes".
            if (String.IsNullOrWhiteSpace(section.Title))
            {
                section.Title = prevSectionTitle;
            } else
            {
                Task.Run(async () => await viewModel.OnSectionTitleBlur(section));
            }
            // Reset after every title blur, so a later blur without a fresh focus restores an
            // empty string rather than another section's title.
            prevSectionTitle = "";
        }
    }

    /// <summary>
    /// Shared by the title and content boxes, so a content box's focus also overwrites
    /// prevSectionTitle with its section's title.
    /// </summary>
    private void SectionTextBox_OnGotFocus(object? sender, GotFocusEventArgs e)
    {
        UpdateContainerVisualState(sender, true);

        var textBox = sender as TextBox;
        if (textBox == null) return;
        var dataContext = textBox.DataContext;

        if (dataContext is AlbeMex.Models.ResponseModels.SummaryCustomTemplateSection section)
        {
            prevSectionTitle = section.Title;
        }
    }

    private void UpdateContainerVisualState(object? sender, bool isFocused)
    {
        if (sender is TextBox textBox)
        {
            // Walks up from the text box to the nearest Border that carries the "focus-container"
            // class. If there is none, nothing changes.
            var container = textBox.GetVisualAncestors()
                .OfType<Border>()
                .FirstOrDefault(b => b.Classes.Contains("focus-container"));
            
            if (container != null)
            {
                // Read-only boxes never receive the "editing" class, even while they are focused.
                if (isFocused && !textBox.IsReadOnly)
                {
                    if (!container.Classes.Contains("editing"))
                        container.Classes.Add("editing");
                }
                else
                {
                    if (container.Classes.Contains("editing"))
                        container.Classes.Remove("editing");
                }
            }
        }
    }

    // --- Drag and Drop Logic ---

    private void OnDragHandlePointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Control handle)
        {
            // Only a left-button press starts a drag.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                // The nearest ContentPresenter ancestor of the handle is taken as the row's item
                // container.
                var container = handle.GetVisualAncestors().OfType<ContentPresenter>().FirstOrDefault();
                var itemsControl = container?.GetVisualAncestors().OfType<ItemsControl>().FirstOrDefault();
                
                if (container != null && itemsControl != null)
                {
                    _draggedItemContainer = container;
                    _dragStartPointerPosition = e.GetPosition(this);
                    
                    // Ensure transform is ready
                    if (_draggedItemContainer.RenderTransform is not TranslateTransform)
                    {
                        // Ensures a TranslateTransform exists; any other kind of transform already
                        // set is replaced.
                        _draggedItemContainer.RenderTransform = new TranslateTransform();
                    }
                    _dragTransform = (TranslateTransform)_draggedItemContainer.RenderTransform;
                    
                    _originalZIndex = _draggedItemContainer.ZIndex;
                    // Raised so the dragged row paints above its neighbours while it is translated
                    // across them.
                    _draggedItemContainer.ZIndex = 99999; 

                    // Snapshot all items
                    _dragItems.Clear();
                    // Finds the panel that directly holds the container. Its children are
                    // enumerated in panel order, and that order defines the indexes.
                    var panel = itemsControl.GetVisualDescendants()
                        .OfType<Panel>()
                        .FirstOrDefault(p => p.Children.Contains(container));
                    
                    if (panel != null)
                    {
                        int i = 0;
                        foreach (var child in panel.Children)
                        {
                            if (child is Control c)
                            {
                                var section = c.DataContext as AlbeMex.Models.ResponseModels.SummaryCustomTemplateSection;
                                if (section != null)
                                {
                                    if (c.RenderTransform is not TranslateTransform)
                                        c.RenderTransform = new TranslateTransform();

                                    // Setup Transition for smooth swapping (except for dragged item)
                                    var t = (TranslateTransform)c.RenderTransform;
                                    if (c == container)
                                    {
                                        // Disable transition for dragged item so it follows instantly
                                        t.Transitions = null; 
                                    }
                                    else
                                    {
                                        // Non-dragged rows get a 200 ms Y transition, so their
                                        // shift in UpdateLiveVisuals animates. The check keeps
                                        // repeated drags from adding it twice.
                                        if (t.Transitions == null) t.Transitions = new Avalonia.Animation.Transitions();
                                        if (!t.Transitions.OfType<Avalonia.Animation.DoubleTransition>().Any(tr => tr.Property == TranslateTransform.YProperty))
                                        {
                                            t.Transitions.Add(new Avalonia.Animation.DoubleTransition
                                            {
                                                Property = TranslateTransform.YProperty,
                                                Duration = TimeSpan.FromMilliseconds(200),
                                                Easing = new Avalonia.Animation.Easings.CircularEaseOut()
                                            });
                                        }
                                    }

                                    _dragItems.Add(new ItemDragInfo
                                    {
                                        Container = c,
                                        Index = i,
                                        Bounds = c.Bounds,
                                        Section = section,
                                        Transform = (TranslateTransform)c.RenderTransform
                                    });
                                    if (c == container) _draggedItemIndex = i;
                                    i++;
                                }
                            }
                        }
                    }
                    
                    _currentDropIndex = _draggedItemIndex;

                    // Handlers are attached to the handle for this drag only and are detached on
                    // release. Pointer capture keeps the events flowing to the handle after the
                    // pointer leaves it.
                    handle.PointerMoved += OnDragHandlePointerMoved;
                    handle.PointerReleased += OnDragHandlePointerReleased;
                    
                    e.Pointer.Capture(handle);
                }
            }
        }
    }

    private void OnDragHandlePointerMoved(object? sender, PointerEventArgs e)
    {
        if (_draggedItemContainer == null || _dragTransform == null || _dragItems.Count == 0) return;

        Point currentPointerPosition = e.GetPosition(this);
        // Vertical distance in view coordinates from the press point. Only Y is applied, so the
        // row moves vertically only.
        var deltaY = currentPointerPosition.Y - _dragStartPointerPosition.Y;

        _dragTransform.Y = deltaY;

        // Determine Drop Index
        var itemRect = _dragItems[_draggedItemIndex].Bounds;
        // The dragged row's original center shifted by deltaY. For example, bounds at Y 100 with
        // height 40 give center 120, and with deltaY 55 the value is 175.
        double currentCenterY = itemRect.Center.Y + deltaY;

        int newDropIndex = _draggedItemIndex;
        
        // Picks the section whose original center is closest to the current center, excluding any
        // named "meeting_concept". Snapshot bounds are used, so the preview offsets do not move
        // the targets.
        var target = _dragItems
            .Where(i => i.Section.Name != "meeting_concept")
            .MinBy(i => Math.Abs(i.Bounds.Center.Y - currentCenterY));
            
        if (target != null)
        {
            newDropIndex = target.Index;
        }

        // Prevent moving the meeting_concept item
        if (_dragItems[_draggedItemIndex].Section.Name == "meeting_concept")
        {
            newDropIndex = _draggedItemIndex;
        }

        // Visuals are recomputed only when the slot changes, not on every pointer move.
        if (newDropIndex != _currentDropIndex)
        {
            _currentDropIndex = newDropIndex;
            UpdateLiveVisuals();
        }
    }

    private void UpdateLiveVisuals()
    {
        if (_draggedItemIndex == -1) return;

        // Each displaced row shifts by the dragged row's height. For example, dragging index 1
        // (height 40) to slot 3 gives rows 2 and 3 Y = -40; dragging 3 to 1 gives rows 1 and 2 Y =
        // +40.
        double draggedHeight = _dragItems[_draggedItemIndex].Bounds.Height; 
        
        foreach (var item in _dragItems)
        {
            if (item.Index == _draggedItemIndex) continue; 

            double offset = 0;
            if (_draggedItemIndex < _currentDropIndex)
            {
                // Dragging Down. Items between (Old, New] move UP.
                if (item.Index > _draggedItemIndex && item.Index <= _currentDropIndex)
                {
                    offset = -draggedHeight;
                }
            }
            else if (_draggedItemIndex > _currentDropIndex)
            {
                // Dragging Up. Items between [New, Old) move DOWN.
                if (item.Index < _draggedItemIndex && item.Index >= _currentDropIndex)
                {
                    offset = draggedHeight;
                }
            }

            // Rows outside the range are set back to 0, which undoes offsets left by an earlier
            // preview slot.
            item.Transform.Y = offset;
        }
    }

    private void OnDragHandlePointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (sender is Control handle)
        {
            // Releases capture and detaches the drag handlers first, so the next press starts with
            // a single subscription.
            e.Pointer.Capture(null);
            handle.PointerMoved -= OnDragHandlePointerMoved;
            handle.PointerReleased -= OnDragHandlePointerReleased;

            if (_draggedItemContainer != null)
            {
                if (this.DataContext is PopupTemplateEditorViewModel viewModel)
                {
                    // A move is requested only when both indexes are valid and the slot differs
                    // from the start position.
                    if (_draggedItemIndex != -1 && _currentDropIndex != -1 && _draggedItemIndex != _currentDropIndex)
                    {
                        // Sections are read before _dragItems is cleared further down.
                        var source = _dragItems[_draggedItemIndex].Section;
                        var target = _dragItems[_currentDropIndex].Section;
                        // On this path the preview offsets are left in place and only the ZIndex
                        // is restored, unlike the no-move paths.
                        ResetDragState(resetTransforms: false);
                        // MoveSection receives the source and target section objects, not indexes.
                        Task.Run(async () => await viewModel.MoveSection(source, target));
                    }
                    else
                    {
                        ResetDragState(resetTransforms: true);
                    }
                }
                else
                {
                    ResetDragState(resetTransforms: true);
                }
            }
            else
            {
                ResetDragState(resetTransforms: true);
            }
            
            // Clears the drag state on every release path; with the container null, later move
            // events return at once.
            _draggedItemContainer = null;
            _dragTransform = null;
            _dragItems.Clear();
            _draggedItemIndex = -1;
            _currentDropIndex = -1;
        }
    }

    private void ResetDragState(bool resetTransforms)
    {
        if (_draggedItemContainer != null)
        {
            _draggedItemContainer.ZIndex = _originalZIndex;
        }

        if (resetTransforms)
        {
            // If not animated by VM, reset everything
            foreach (var item in _dragItems)
            {
                if (item.Transform != null)
                {
                    // Transitions are cleared before zeroing, so rows snap back at once instead of
                    // animating. This also drops the Y transition, which the next press adds
                    // again.
                    if (item.Transform.Transitions != null) item.Transform.Transitions.Clear();
                    item.Transform.X = 0;
                    item.Transform.Y = 0;
                }
            }
        }
    }

    private void SectionToggleSwitch_OnIsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (sender is ToggleSwitch toggleSwitch)
        {
            // Acts only while the pointer is over the switch or it has keyboard focus within.
            // IsChecked changes that do not come from the user at the switch, such as binding
            // updates, therefore send nothing to the view model.
            if (toggleSwitch.IsPointerOver || toggleSwitch.IsKeyboardFocusWithin)
            {
                var dataContext = this.DataContext;
                if (dataContext is not PopupTemplateEditorViewModel viewModel) return;

                dataContext = toggleSwitch.DataContext;
                if (dataContext is AlbeMex.Models.ResponseModels.SummaryCustomTemplateSection section)
                {
                    Task.Run(async () => await viewModel.OnSectionEnabledChanged(section));
                }
            }
        }
    }
}
