/*
 * An immutable language entry for selectors. Unset properties default to the key zh-TW, the name
 * 中文, and selectable. ToString returns DisplayName, so controls that show the object as text show
 * its name.
 */
namespace AlbeMex.Models;

public class LanguageOptionModel
{
    public string Key { get; init; } = "zh-TW";
    public string DisplayName { get; init; } = "中文";
    public bool IsSelectable { get; init; } = true;

    public override string ToString() => DisplayName;
}
