using System;

namespace AlbeMex.Models;

/// <summary>
/// 上傳檔案檢查的錯誤狀態。
/// </summary>
[Flags]
public enum UploadFileInvalidStatus
{
    /// <summary>
    /// 無錯誤。
    /// </summary>
    None = 0,

    /// <summary>
    /// 不支援此類型的檔案。
    /// </summary>
    NotSupportedExtension = 1 << 0,

    /// <summary>
    /// 超過檔案大小限制。
    /// </summary>
    ExceedLimitOfFileSize = 1 << 1,

    /// <summary>
    /// 剩餘可用秒數不足。
    /// </summary>
    ExceedAvailableSeconds = 1 << 2,
}
