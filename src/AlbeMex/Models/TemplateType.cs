using System.Runtime.Serialization;

namespace AlbeMex.Models;

/// <summary>
/// 摘要範本類型。
/// </summary>
public enum TemplateType
{
    /// <summary>
    /// 自訂摘要模板。
    /// </summary>
    [EnumMember(Value = "custom")]
    Custom,

    /// <summary>
    /// 管理員共用自訂摘要模板。
    /// </summary>
    [EnumMember(Value = "admin_custom")]
    AdminCustom,


    /// <summary>
    /// 預設摘要模板。
    /// </summary>
    [EnumMember(Value = "default")]
    Default,
}
