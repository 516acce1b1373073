/*
 * Builds the app's static configuration: the plan tiers, the app version string, whether the host
 * is macOS, and several lists of language options for the selectors. It derives from AppDataBase,
 * so constructing it first creates the app-data folder. The constructor builds the fixed two-entry
 * system language list once and then calls ResetLanguageOptions, which fills the five feature
 * lists from the shared GenerateLanguageOptions factory. The Parse methods turn a plan level or a
 * language key into display text or a badge image path. IsSupportedLang tests a key against the
 * system languages only.
 */
using System;
using System.Collections.Generic;
using AlbeMex.Utils;

namespace AlbeMex.Models;

public class AppConfigModel : AppDataBase
{
    /// <summary>
    /// Tiers are ordered by ascending Level, and the levels jump from 3 to 7. The Parse methods
    /// treat the final entry (PlanTypes[^1]) as the highest tier, so a new tier must keep the list
    /// sorted by Level with the highest last. Names are read from resource strings when the
    /// instance is created.
    /// </summary>
    public readonly List<PlanType> PlanTypes =
    [
        new PlanType(AlbeMex.Assets.Resources.PlanTypeFree, "free-badge", 0),
        new PlanType(AlbeMex.Assets.Resources.PlanTypeStandard, "standard-badge", 1),
        new PlanType(AlbeMex.Assets.Resources.PlanTypePro, "pro-badge", 2),
        new PlanType(AlbeMex.Assets.Resources.PlanTypeBusiness, "business-badge", 3),
        new PlanType(AlbeMex.Assets.Resources.PlanTypeEnterprisePro, "enterprise-pro-badge", 7),
    ];

    /// <summary>
    /// The base constructor runs before this body, so the app-data folder already exists here.
    /// SystemLanguageOptions has no setter, so it can only be assigned in this constructor.
    /// </summary>
    public AppConfigModel()
    {
        AppVersion = typeof(AppConfigModel).Assembly.GetName().Version!.ToString(3);
        IsMacOs = OperatingSystem.IsMacOS();
        // Holds only English and Traditional Chinese, in that order. ParseLanguageKeyToName and
        // IsSupportedLang search this list and no other.
        SystemLanguageOptions = GenerateLanguageOptions("en-US", "zh-TW");
        ResetLanguageOptions();
    }

    public string AppVersion { get; set; }
    /// <summary>
    /// The five feature lists have private setters, and within this class they are only replaced as
    /// a whole by ResetLanguageOptions.
    /// </summary>
    public List<LanguageOptionModel> BatchAsrLanguageOptions { get; private set; }
    public List<LanguageOptionModel> StreamingAsrLanguageOptions { get; private set; }
    public List<LanguageOptionModel> TranslationLanguageOptions { get; private set; }
    public List<LanguageOptionModel> SummaryLanguageOptions { get; private set; }
    public List<LanguageOptionModel> MeetingTranslationLanguageOptions { get; private set; }
    public int AsrSourceLanguageDefaultIndex { get; }
    public int AsrTargetLanguageDefaultIndex { get; }
    public bool IsMacOs { get; set; }
    public List<LanguageOptionModel> SystemLanguageOptions { get; }

    /// <summary>
    /// Maps a plan level to its localized plan name. A level above the highest tier's level is
    /// clamped to that tier, so 9 yields the name of the level-7 plan. Any other level must match a
    /// tier exactly: 2 yields the Pro name, while 5 or -1 match nothing and yield the literal "Not
    /// Found". The result is logged before it is returned.
    /// </summary>
    public string ParseLevelToName(int level)
    {
        var lastPlan = PlanTypes[^1];
        string result;
        if (level <= lastPlan.Level)
        {
            result = PlanTypes.Find(pt => pt.Level == level)?.Name ?? "Not Found";
        }
        else
        {
            result = lastPlan.Name;
        }
        App.Logger.Info($"ParseLevelToName result = {result}");
        return result;
    }
    public string ParseLevelToImageSource(int level)
    {
        var lastPlan = PlanTypes[^1];
        string imageName;
        if (level <= lastPlan.Level)
        {
            imageName = PlanTypes.Find(pt => pt.Level == level)?.ImageName ?? "Not Found";
        }
        else
        {
            imageName = lastPlan.ImageName;
        }
        var result = $"avares://AlbeMex/Assets/Images/{imageName}.png";
        App.Logger.Info($"ParseLevelToImageSource result = {result}");
        return result;
    }
    /// <summary>
    /// Looks the key up only in SystemLanguageOptions. "zh-TW" returns its display name, while
    /// "ja-JP", though the other lists offer it, returns "Not Found". A null key matches no entry
    /// and also returns "Not Found".
    /// </summary>
    public string ParseLanguageKeyToName(string key)
    {
        var item = SystemLanguageOptions.Find(item => item.Key == key);

        if (item == null)
        {
            return "Not Found";
        }

        return item.DisplayName;
    }

    /// <summary>
    /// Replaces all five feature lists with new instances. Display names are read from the resource
    /// strings while each list is built, so calling this again picks up whatever those resources
    /// return at that moment. Lists handed out earlier keep their old entries, so holders must
    /// re-read the properties. SystemLanguageOptions is not rebuilt here.
    /// </summary>
    internal void ResetLanguageOptions()
    {
        StreamingAsrLanguageOptions = GenerateStreamingAsrLanguageOptions();
        TranslationLanguageOptions = GenerateTranslationLanguageOptions();
        BatchAsrLanguageOptions = GenerateBatchAsrLanguageOptions();
        SummaryLanguageOptions = GenerateSummaryLanguageOptions();
        MeetingTranslationLanguageOptions = GenerateMeetingTranslationLanguageOptions();
    }

    /// <summary>
    /// Public and static, so a batch recognition list can be built without an instance. Each call
    /// returns a new list, holding the same 13 codes in the same order as the streaming list.
    /// </summary>
    public static List<LanguageOptionModel> GenerateBatchAsrLanguageOptions()
    {
        return GenerateLanguageOptions("en-US", "zh-TW", "th-TH", "vi-VN", "ms-MY", "ja-JP", "ko-KR", "es-ES", "de-DE", "fr-FR", "ru-RU", "fi-FI", "id-ID");
    }

    private static List<LanguageOptionModel> GenerateStreamingAsrLanguageOptions()
    {
        return GenerateLanguageOptions("en-US", "zh-TW", "th-TH", "vi-VN", "ms-MY", "ja-JP", "ko-KR", "es-ES", "de-DE", "fr-FR", "ru-RU", "fi-FI", "id-ID");
    }

    /// <summary>
    /// Uses the same codes as the recognition lists but puts the non-selectable "unknown"
    /// placeholder first. Index 0 of TranslationLanguageOptions is therefore a prompt rather than a
    /// language.
    /// </summary>
    private static List<LanguageOptionModel> GenerateTranslationLanguageOptions()
    {
        return GenerateLanguageOptions("unknown", "en-US", "zh-TW", "th-TH", "vi-VN", "ms-MY", "ja-JP", "ko-KR", "es-ES", "de-DE", "fr-FR", "ru-RU", "fi-FI", "id-ID");
    }

    /// <summary>
    /// This list starts with Traditional Chinese while the recognition lists start with English, so
    /// index 0 means a different language in each.
    /// </summary>
    private static List<LanguageOptionModel> GenerateSummaryLanguageOptions()
    {
        return GenerateLanguageOptions("zh-TW", "en-US", "ja-JP");
    }

    /// <summary>
    /// The widest list, with 22 codes. It includes several, such as zh-CN, ar-SA and pt-PT, that
    /// the recognition lists lack, and it leaves out fi-FI.
    /// </summary>
    private static List<LanguageOptionModel> GenerateMeetingTranslationLanguageOptions()
    {
        return GenerateLanguageOptions("zh-TW",
                                       "zh-CN",
                                       "en-US",
                                       "ja-JP",
                                       "es-ES",
                                       "ar-SA",
                                       "pt-PT",
                                       "bn-BD",
                                       "ru-RU",
                                       "de-DE",
                                       "fr-FR",
                                       "it-IT",
                                       "pl-PL",
                                       "uk-UA",
                                       "nl-NL",
                                       "tr-TR",
                                       "ko-KR",
                                       "ro-RO",
                                       "th-TH",
                                       "vi-VN",
                                       "id-ID",
                                       "ms-MY");
    }

    /// <summary>
    /// Turns each code into a LanguageOptionModel in the order given, so the argument order sets
    /// both the selector order and the meaning of each index. Each recognized code gets a display
    /// name built by StringHelper.FormatWithSupplement from the language's native name and its
    /// localized resource name. A repeated code yields repeated entries, and an empty argument list
    /// yields an empty list.
    /// </summary>
    private static List<LanguageOptionModel> GenerateLanguageOptions(params string[] languageCodes)
    {
        var languageOptions = new List<LanguageOptionModel>();
        foreach (var languageCode in languageCodes)
        {
            switch (languageCode)
            {
                // This is the only entry created with IsSelectable false. Its text is the
                // SelectorPleaseSelectLanguage resource rather than a language name.
                case "unknown":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = AlbeMex.Assets.Resources.SelectorPleaseSelectLanguage,
                            IsSelectable = false
                        });
                    break;
                case "zh-TW":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("繁體中文", AlbeMex.Assets.Resources.LanguageTraditionalChinese)
                        });
                    break;
                case "zh-CN":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("简体中文", AlbeMex.Assets.Resources.LanguageSimplifiedChinese)
                        });
                    break;
                case "en-US":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("English", AlbeMex.Assets.Resources.LanguageEnglish)
                        });
                    break;
                case "es-ES":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Español", AlbeMex.Assets.Resources.LanguageSpanish)
                        });
                    break;
                case "ja-JP":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("日本語", AlbeMex.Assets.Resources.LanguageJapanese)
                        });
                    break;
                case "ko-KR":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("한국어", AlbeMex.Assets.Resources.LanguageKorean)
                        });
                    break;
                case "th-TH":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("ไทย", AlbeMex.Assets.Resources.LanguageThai)
                        });
                    break;
                case "vi-VN":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Tiếng Việt", AlbeMex.Assets.Resources.LanguageVietnamese)
                        });
                    break;
                case "ar-SA":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("العربية", AlbeMex.Assets.Resources.LanguageArabic)
                        });
                    break;
                case "pt-PT":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Português", AlbeMex.Assets.Resources.LanguagePortuguese)
                        });
                    break;
                case "bn-BD":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("বাংলা", AlbeMex.Assets.Resources.LanguageBengali)
                        });
                    break;
                case "ru-RU":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Русский", AlbeMex.Assets.Resources.LanguageRussian)
                        });
                    break;
                case "de-DE":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Deutsch", AlbeMex.Assets.Resources.LanguageGerman)
                        });
                    break;
                case "it-IT":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Italiano", AlbeMex.Assets.Resources.LanguageItalian)
                        });
                    break;
                case "pl-PL":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Polski", AlbeMex.Assets.Resources.LanguagePolish)
                        });
                    break;
                case "uk-UA":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Українська", AlbeMex.Assets.Resources.LanguageUkrainian)
                        });
                    break;
                case "nl-NL":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Nederlands", AlbeMex.Assets.Resources.LanguageDutch)
                        });
                    break;
                case "tr-TR":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Türkçe", AlbeMex.Assets.Resources.LanguageTurkish)
                        });
                    break;
                case "ro-RO":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Română", AlbeMex.Assets.Resources.LanguageRomanian)
                        });
                    break;
                case "fr-FR":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Français", AlbeMex.Assets.Resources.LanguageFrench)
                        });
                    break;
                case "fi-FI":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Suomi", AlbeMex.Assets.Resources.LanguageFinnish)
                        });
                    break;
                case "id-ID":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Bahasa Indonesia", AlbeMex.Assets.Resources.LanguageIndonesian)
                        });
                    break;
                case "ms-MY":
                    languageOptions.Add(
                        new LanguageOptionModel
                        {
                            Key = languageCode,
                            DisplayName = StringHelper.FormatWithSupplement("Bahasa Melayu", AlbeMex.Assets.Resources.LanguageMalay)
                        });
                    break;
                // The string switch is case-sensitive. An unrecognized code, such as "xx-XX" or
                // "EN-US", is skipped without error, so the result can be shorter than the input.
                default:
                    continue;
            }
        }
        return languageOptions;
    }

    /// <summary>
    /// Checks membership in SystemLanguageOptions only. With the list the constructor builds, this
    /// is true just for "en-US" and "zh-TW".
    /// </summary>
    public bool IsSupportedLang(string key)
    {
        return SystemLanguageOptions.Exists(x => x.Key == key);
    }
}
