/*
 * A selector entry for a summary template. Either template id may be null, and ToString returns
 * DisplayName for display.
 */
namespace AlbeMex.Models;

public class TemplateOptionModel
{
    public string DisplayName { get; set; } = "通用會議";
    public bool IsSelectable { get; set; } = true;
    public int? SummaryCustomTemplateId { get; set; }
    public int? SummaryTemplateId { get; set; }

    public override string ToString() => DisplayName;
}
