using AlbeMex.Models.ResponseModels;
using Avalonia.Collections;

namespace AlbeMex.Models;

/// <summary>
/// The last answers of some APIs, so that an unchanged answer doesn't refresh the UI.
/// </summary>
public class ApiCacheModel
{
    public AvaloniaList<SummaryCustomTemplateModel>? CustomTemplates { get; set; }

    /// <summary>
    /// Null until first set, as with CustomTemplates. The two lists are cached independently.
    /// </summary>
    public AvaloniaList<SummaryCustomTemplateModel>? CustomTemplatesIncludedFavorite { get; set; }
}
