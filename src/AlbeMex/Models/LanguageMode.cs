/*
 * Monolingual is 0, so it is this enum's default value.
 */
namespace AlbeMex.Models;

public enum LanguageMode
{
    Monolingual,
    Bilingual,
}
