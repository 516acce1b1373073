/*
 * A named group of summary templates.
 */
using Avalonia.Collections;
using AlbeMex.Models.ResponseModels;

namespace AlbeMex.Models;

public class TemplateCategory
{
    public int Category { get; init; }

    /// <summary>
    /// Computed on every read from Category. The values 0 to 5 map to their resource names, and any
    /// other value, such as 6 or -1, falls back to the Basic name, the same as 0.
    /// </summary>
    public string Name =>
        Category switch
        {
            0 => AlbeMex.Assets.Resources.TemplatesCategoryBasic,
            1 => Assets.Resources.TemplatesCategoryProduct,
            2 => AlbeMex.Assets.Resources.TemplatesCategoryBusiness,
            3 => AlbeMex.Assets.Resources.TemplatesCategoryEducation,
            4 => AlbeMex.Assets.Resources.TemplatesCategoryMedical,
            5 => AlbeMex.Assets.Resources.TemplatesCategoryInterview,
            _ => AlbeMex.Assets.Resources.TemplatesCategoryBasic
        };

    public AvaloniaList<SummaryTemplateModel> Templates { get; set; } = new();
}
