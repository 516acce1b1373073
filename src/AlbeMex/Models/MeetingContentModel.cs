/*
 * A list item for one meeting. It has plain data properties plus IsChecked and IsVisible, which
 * are the only two that raise PropertyChanged, and they do so on every assignment.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AlbeMex.Models;

public class MeetingContentModel : INotifyPropertyChanged, IMeetingModel
{
    private bool _isChecked;
    /// <summary>
    /// Starts as true, so a new item is visible until something sets it to false.
    /// </summary>
    private bool _isVisible = true;

    public int Id { get; set; }
    public Status Status { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Duration { get; set; }
    public DateTime? CreatedAt { get; set; } = null;
    public int Index { get; set; }
    public bool HasSummary { get; set; } = false;

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            OnPropertyChanged(nameof(IsChecked));
        }
    }
    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Protected and virtual, so subclasses can raise notifications for their own properties or add
    /// behavior around raising them.
    /// </summary>
    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
