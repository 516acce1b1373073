namespace AlbeMex.Models;

/// <summary>
/// 會議記錄的客戶端狀態。
/// </summary>
public enum MeetingCacheStatus
{
    /// <summary>
    /// 閒置。
    /// </summary>
    Idle,

    /// <summary>
    /// 進行中。
    /// </summary>
    InProgress,

    /// <summary>
    /// 已結束，準備設定時長。
    /// </summary>
    ReadyToSetDuration,

    /// <summary>
    /// 已設定時長，等待上傳逐字稿。
    /// </summary>
    ReadyToUploadTranscript,

    /// <summary>
    /// 完成。
    /// </summary>
    Done,
}
