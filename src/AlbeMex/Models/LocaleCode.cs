namespace AlbeMex.Models;

/// <summary>
/// BCP-47 的語言代碼。
/// </summary>
public static class LocaleCode
{
    /// <summary>
    /// 未知的語言代碼。
    /// </summary>
    public const string Unknown = "unknown";

    /// <summary>
    /// 阿拉伯語 (沙烏地阿拉伯)
    /// </summary>
    public const string Arabic = "ar-SA";

    /// <summary>
    /// 孟加拉語 (孟加拉)
    /// </summary>
    public const string Bengali = "bn-BD";

    /// <summary>
    /// 荷蘭語 (荷蘭)
    /// </summary>
    public const string Dutch = "nl-NL";

    /// <summary>
    /// 英文 (美國)
    /// </summary>
    public const string English = "en-US";

    /// <summary>
    /// 芬蘭語 (芬蘭)
    /// </summary>
    public const string Finnish = "fi-FI";

    /// <summary>
    /// 法語 (法國)
    /// </summary>
    public const string French = "fr-FR";

    /// <summary>
    /// 德語 (德國)
    /// </summary>
    public const string German = "de-DE";

    /// <summary>
    /// 印尼語 (印尼)
    /// </summary>
    public const string Indonesian = "id-ID";

    /// <summary>
    /// 義大利語 (義大利)
    /// </summary>
    public const string Italian = "it-IT";

    /// <summary>
    /// 日語 (日本)
    /// </summary>
    public const string Japanese = "ja-JP";

    /// <summary>
    /// 韓語 (韓國)
    /// </summary>
    public const string Korean = "ko-KR";

    /// <summary>
    /// 馬來語 (馬來西亞)
    /// </summary>
    public const string Malay = "ms-MY";

    /// <summary>
    /// 波蘭語 (波蘭)
    /// </summary>
    public const string Polish = "pl-PL";

    /// <summary>
    /// 葡萄牙語 (葡萄牙)
    /// </summary>
    public const string Portuguese = "pt-PT";

    /// <summary>
    /// 羅馬尼亞語 (羅馬尼亞)
    /// </summary>
    public const string Romanian = "ro-RO";

    /// <summary>
    /// 俄語 (俄羅斯)
    /// </summary>
    public const string Russian = "ru-RU";

    /// <summary>
    /// 簡體中文 (中國)
    /// </summary>
    public const string SimplifiedChinese = "zh-CN";

    /// <summary>
    /// 西班牙語 (西班牙)
    /// </summary>
    public const string Spanish = "es-ES";

    /// <summary>
    /// 泰語 (泰國)
    /// </summary>
    public const string Thai = "th-TH";

    /// <summary>
    /// 繁體中文 (台灣)
    /// </summary>
    public const string TraditionalChinese = "zh-TW";

    /// <summary>
    /// 土耳其語 (土耳其)
    /// </summary>
    public const string Turkish = "tr-TR";

    /// <summary>
    /// 烏克蘭語 (烏克蘭)
    /// </summary>
    public const string Ukrainian = "uk-UA";

    /// <summary>
    /// 越南語 (越南)
    /// </summary>
    public const string Vietnamese = "vi-VN";
}
