/*
 * Fields of a meeting record, including its server-side Status, a nullable name and a nullable
 * creation time.
 */
using System;

namespace AlbeMex.Models;

public interface IMeetingModel
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public Status Status { get; set; }
    public int Duration { get; set; }
    public DateTime? CreatedAt { get; set; }
    public bool IsChecked { get; set; }
}
