namespace AlbeMex.Models;

/// <summary>
/// 會議記錄的伺服器端狀態。
/// </summary>
public enum Status
{
    /// <summary>
    /// 等待中。
    /// </summary>
    Pending,

    /// <summary>
    /// 處理中。
    /// </summary>
    Processing,

    /// <summary>
    /// 已完成。
    /// </summary>
    Finished,

    /// <summary>
    /// 失敗。
    /// </summary>
    Failed,

    /// <summary>
    /// 尚未開始（同 Pending）。
    /// </summary>
    None = Pending,

    /// <summary>
    /// 已開始、等待中（同 Pending）。
    /// </summary>
    Started = Pending,

    /// <summary>
    /// 進行中（同 Processing）。
    /// </summary>
    StillDoing = Processing,
}
