using System.ComponentModel;

namespace AlbeMex.Config;

/// <summary>
/// 指定要針對哪一個裝置來選用專屬音訊處理訊號鏈。
/// </summary>
public enum DeviceMode
{
    /// <summary>
    /// Auto is 0, the value an unassigned DeviceMode takes.
    /// </summary>
    [Description("default")]
    Auto = 0,

    /// <summary>
    /// Ixveto CSP-102(X-Ear 1)。
    /// </summary>
    [Description("Ixveto CSP-102 / X-Ear 1")]
    Ixveto = 1,
}
