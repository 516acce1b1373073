using System;

namespace AlbeMex.Domain.Audio.Player;

public enum PlayerState
{
    /// <summary>
    /// Stopped is 0, so an unassigned PlayerState reads as Stopped.
    /// </summary>
    Stopped,
    Playing,
    Paused,
}

public delegate void PlayerErrorDelegate(Exception ex);
/// <summary>
/// timestamp is in milliseconds, matching Timestamp and Seek.
/// </summary>
public delegate void PlayerProgressDelegate(int timestamp);
public delegate void PlayerStateChangedDelegate(PlayerState state);

/// <summary>
/// Times are ints in milliseconds, so the largest position is int.MaxValue, about 596 hours.
/// </summary>
public interface IAudioPlayer
{
    /// <summary>
    /// 取得目前音訊的總時長（毫秒）。
    /// </summary>
    int Duration { get; }

    /// <summary>
    /// 取得播放器是否已完成初始化（已成功載入檔案且可播放）。
    /// </summary>
    bool IsPlayTaskInitialized { get; }

    /// <summary>
    /// 取得或設定輸出裝置是否啟用噪音消除。
    /// </summary>
    bool IsOutputAudioDeviceDenoise { get; set; }

    /// <summary>
    /// 取得目前是否正在執行跳轉操作。
    /// </summary>
    bool IsSeeking { get; }

    /// <summary>
    /// 取得或設定目前播放時間戳（毫秒）。
    /// </summary>
    int Timestamp { get; set; }

    /// <summary>
    /// 取得目前播放器狀態。
    /// </summary>
    PlayerState State { get; }

    /// <summary>
    /// 發生執行期錯誤時回報異常資訊。
    /// </summary>
    event PlayerErrorDelegate? OnError;

    /// <summary>
    /// 播放進度更新時回報目前時間戳。
    /// </summary>
    event PlayerProgressDelegate? OnProgress;

    /// <summary>
    /// 播放狀態改變時通知最新狀態。
    /// </summary>
    event PlayerStateChangedDelegate? OnStateChanged;

    /// <summary>
    /// 從指定檔案路徑載入音訊來源。
    /// </summary>
    /// <param name="filePath">有效的本機音訊檔路徑。</param>
    /// <returns>成功載入時為 true；否則為 false。</returns>
    bool LoadAudio(string filePath);

    /// <summary>
    /// 暫停播放，但保留目前位置。
    /// </summary>
    void Pause();

    /// <summary>
    /// 從目前位置開始播放已載入的音訊。
    /// </summary>
    void Play();

    /// <summary>
    /// 將播放跳轉到指定毫秒位置。
    /// </summary>
    /// <param name="timestamp">要前往的毫秒位置。</param>
    void Seek(int timestamp);

    /// <summary>
    /// 停止播放。
    /// </summary>
    void Stop();
}
