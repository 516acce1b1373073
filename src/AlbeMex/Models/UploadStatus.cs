namespace AlbeMex.Models;

/// <summary>
/// 檔案上傳的客戶端狀態。
/// </summary>
public enum UploadStatus
{
    /// <summary>
    /// 上傳中。
    /// </summary>
    Uploading,

    /// <summary>
    /// 上傳成功。
    /// </summary>
    Finished,

    /// <summary>
    /// 上傳失敗。
    /// </summary>
    Failed,
}
