using AlbeMex.Config;

namespace AlbeMex.Domain.Audio.Recorder;

/// <summary>
/// 提供音訊錄音服務介面（以 PCM 為格式）。
/// </summary>
public interface IAudioRecorder
{
    /// <summary>
    /// 啟動錄音流程。
    /// </summary>
    void Start();

    /// <summary>
    /// 送出 PCM 資料。
    /// </summary>
    /// <param name="pcm">PCM 資料位元組陣列。</param>
    void Send(byte[] pcm);

    /// <summary>
    /// 結束錄音流程。
    /// </summary>
    void Close();
}
