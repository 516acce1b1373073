/*
 * The editable content of a summary template: its type, title, favorite flag and sections.
 * Sections starts empty, and OriginId may be null while TemplateId cannot.
 */
using System.Collections.Generic;
using AlbeMex.Models.ResponseModels;

namespace AlbeMex.Models;

public class TemplateContent
{
    public TemplateType TemplateType { get; set; }
    public string Title { get; set; } = string.Empty;
    public bool IsFavorite { get; set; } = false;
    public List<SummaryCustomTemplateSection> Sections { get; set; } = new();
    public int TemplateId { get; set; }
    public int? OriginId { get; set; }
}
