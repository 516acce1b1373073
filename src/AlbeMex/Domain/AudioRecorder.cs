/*
 * Records microphone audio, mixed with system playback where a loopback device is found, into an
 * MP3 file. Each buffer is also Opus-encoded for live listeners, and a smoothed input level is
 * published. Start spawns a background loop that reads and mixes the devices, updates the level
 * meter, encodes, raises OnAudioSourceEncodedSample and sends the mixed bytes to the MP3 recorder.
 * Every three seconds the loop checks free space on the recording's drive: it warns below 500 MB
 * and pauses below 100 MB. StopAndSave ends the loop and reports the file path, duration and size;
 * StopWithoutSave closes the recording and deletes its file.
 */
using AlbeMex.Domain.Audio.Device;
using AlbeMex.Domain.Audio.Encoder;
using AlbeMex.Domain.Audio.Recorder;
using AlbeMex.Services;
using AlbeMex.Utils;
using PortAudioSharp;
using Sentry;
using SIPSorceryMedia.Abstractions;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Sources;

namespace AlbeMex.Domain
{
    public class AudioRecorder
    {
        public event EncodedSampleDelegate OnAudioSourceEncodedSample = delegate { };
        public event SourceErrorDelegate OnAudioSourceError = delegate { };
        public event Action<double> OnDbfsAvailable = delegate { };
        private readonly InputAudioDevice _inputAudioDevice;
        private readonly LoopbackAudioDevice? _loopbackAudioDevice;
        private readonly MacLoopbackAudioDevice? _macLoopbackAudioDevice;

        private MediaFormatManager<AudioFormat> formatManager;
        private readonly LoggerService _logger = App.Logger;
        /// <summary>
        /// Replaced in the constructor by a recorder built at the selected format's clock rate.
        /// </summary>
        private readonly FfmpegMp3Recorder _recorder = new FfmpegMp3Recorder(48000, 2, 16, 160);   // MP3録音
        private IAudioEncoder encoder = new OpusAudioEncoder(48000, 2);


        private bool isActivated;
        private bool isPaused;
        private Thread? _audioThread;

        /// <summary>
        /// Stays null until the first buffer, so the average starts at that buffer's level instead
        /// of being pulled up from zero.
        /// </summary>
        private double? _emaDb = null;              // EMA 平滑後的 dBFS
        private long _lastMeterMs = 0;              // 上次送 UI 的時間戳(ms)
        private const int MeterIntervalMs = 33;     // ≈30 FPS
        /// <summary>
        /// Weight of the newest reading; e.g. a previous −40 dBFS and a new −20 give 0.3 × −20 +
        /// 0.7 × −40 = −34.
        /// </summary>
        private const double MeterAlpha = 0.30;     // EMA 平滑係數（0.2~0.4 之間調）
        private const long HintFreeSpaceBytes = 500L * 1024 * 1024; // 500 MB 提示門檻
        private const long MinFreeSpaceBytes = 100L * 1024 * 1024; // 100 MB 安全下限
        /// <summary>
        /// Starts at 0, so the first pass runs the check once TickCount64 has reached three
        /// seconds.
        /// </summary>
        private long _lastDiskCheckMs; // 上次檢查時間
        private const int DiskCheckIntervalMs = 3000; // 每 3 秒檢查一次（可調 1–5 秒）

        public int RecordDuration => _recorder.Duration;

        public AudioRecorder()
        {
            formatManager = new MediaFormatManager<AudioFormat>(encoder.SupportedFormats);
            formatManager.SetSelectedFormat(encoder.SupportedFormats[0]);
            _inputAudioDevice = new InputAudioDevice(-1, formatManager.SelectedFormat.ClockRate, 1);
            _recorder = new FfmpegMp3Recorder(formatManager.SelectedFormat.ClockRate, 2, 16, 160);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                _loopbackAudioDevice = new LoopbackAudioDevice(-1, formatManager.SelectedFormat.ClockRate, 1);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // 目前配置可以成功獲取系統聲音
                // 推測可以從輸入中匹配到音頻環回裝置
                for (var i = 0; i < PortAudio.DeviceCount; i++)
                {
                    if (PortAudio.GetDeviceInfo(i).DisplayName.Contains("SystemAudio"))
                    {
                        _macLoopbackAudioDevice = new MacLoopbackAudioDevice(i, formatManager.SelectedFormat.ClockRate, 1);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// this call should always return immediately.
        /// </summary>
        public void Start()
        {
            // A second Start while the loop is alive only clears the pause flag. After a stop has
            // cleared isActivated, Start builds a new thread and restarts the recorder.
            if (isActivated)
            {
                Continue();
                return;
            }

            // 重置顯示狀態，避免第二次錄音起步還掛著上一輪殘值
            _emaDb = null;
            _lastMeterMs = 0;

            isActivated = true;
            _recorder.Start();
            _audioThread = new Thread(StartAudioTask) { IsBackground = true };
            _audioThread.Start();
        }

        public void Pause()
        {
            isPaused = true;
        }

        private void Continue()
        {
            isPaused = false;
        }

        public (string filePath, double durationSec, UInt64 sizeBytes) StopAndSave()
        {
            isActivated = false;
            // Skips the join when called on the audio thread itself, e.g. from an
            // OnAudioSourceError handler, which would otherwise wait on itself. The join ensures
            // no further Send reaches the recorder after Close.
            if (_audioThread != null && _audioThread != Thread.CurrentThread) _audioThread.Join();
            _recorder.Close();

            var fp = _recorder.FilePath;
            ulong size = 0;
            if (!string.IsNullOrEmpty(fp) && File.Exists(fp))
            {
                size = (ulong)new FileInfo(fp).Length;
            }

            // Recorder duration is in milliseconds; e.g. 65432 becomes 65.432 s.
            var dur = (_recorder.Duration / 1000.0);

            _logger.Info("Direct MP3 done, " + fp);
            // A null path comes back as an empty string, and the size stays 0 when the file is
            // missing.
            return (fp ?? "", dur,size);

        }

        // 新增：停止但不保存檔案（用於錄音太短）
        public void StopWithoutSave()
        {
            // Unlike StopAndSave, this does not join the loop thread before closing.
            isActivated = false;
            _recorder.Close();
            if (File.Exists(_recorder.FilePath)) File.Delete(_recorder.FilePath);
        }

        private void StartAudioTask()
        {
            if (!isActivated) return;
            isPaused = false;
            _inputAudioDevice.Open();
            _loopbackAudioDevice?.Open();
            _macLoopbackAudioDevice?.Open();
            while (isActivated)
            {
                try
                {
                    // The pause check comes before the disk check, so no disk checks run while
                    // paused.
                    if (isPaused)
                    {
                        Thread.Sleep(15);
                        continue;
                    }

                    // --- 磁碟檢查（限頻） ---
                    var nowMs = Environment.TickCount64;
                    if (nowMs - _lastDiskCheckMs >= DiskCheckIntervalMs)
                    {
                        // The timestamp advances only when a path exists, so with no path the
                        // check is retried on every pass.
                        var p = _recorder?.FilePath;
                        if (!string.IsNullOrWhiteSpace(p))
                        {
                            // Below 500 MB a warning is raised at each check, so at most once
                            // every three seconds.
                            _lastDiskCheckMs = nowMs;

                            // 500MB 提示
                            if (!HasEnoughDiskSpace(p!, HintFreeSpaceBytes))
                                OnAudioSourceError?.Invoke("Running out of space.");

                            // 100MB 自動暫停（避免在 close 時才爆）
                            if (!HasEnoughDiskSpace(p!, MinFreeSpaceBytes))
                            {
                                _logger.Error("Low disk space detected, auto-pausing recording.");
                                OnAudioSourceError?.Invoke("Recording paused due to low disk space.");
                                // 就地停止吃麥克風、不再 Encoder/Send
                                Pause();                // 設 isPaused = true
                                // From here the loop only sleeps until Start resumes it through
                                // Continue; space is checked again at the next due check.
                                continue;               // 跳過本輪讀取與編碼
                            }
                        }
                    }
                    Task<byte[]> task = Task.Run(_inputAudioDevice.ReadTask);
                    byte[] inputBuffer = task.GetAwaiter().GetResult();
                    byte[] outputBuffer = inputBuffer;
                    if (_loopbackAudioDevice != null)
                    {
                        outputBuffer = _loopbackAudioDevice.Read();
                    }
                    else if (_macLoopbackAudioDevice != null)
                    {
                        outputBuffer = _macLoopbackAudioDevice.Read();
                    }

                    var data = AudioHelper.MixChannels(inputBuffer, outputBuffer);
                    // The Opus format is stereo, so e.g. 3840 bytes give 1920 samples and a
                    // duration argument of 960.
                    var pcm = new short[(int)Math.Ceiling(0.5 * data.Length)];

                    Buffer.BlockCopy(data, 0, pcm, 0, data.Length);
                    // === 新增：計算並回報 dBFS ===
                    double rawDb = RmsDbfsFromInt16(pcm);
                    // Exponential moving average, updated for every buffer even when no reading is
                    // reported.
                    _emaDb = _emaDb is null ? rawDb : (MeterAlpha * rawDb + (1 - MeterAlpha) * _emaDb.Value);

                    long now = Environment.TickCount64;
                    // Reports at most once per 33 ms, about 30 times a second, and the handler
                    // runs on this audio thread.
                    if (now - _lastMeterMs >= MeterIntervalMs)
                    {
                        _lastMeterMs = now;
                        OnDbfsAvailable(_emaDb!.Value);
                    }

                    // === 原有：編碼送 LAN、灌入 MP3 檔 ===
                    var encodedSample = encoder.EncodeAudio(pcm, formatManager.SelectedFormat);

                    if (encodedSample != null)
                    {
                        OnAudioSourceEncodedSample?.Invoke((uint)(pcm.Length / formatManager.SelectedFormat.ChannelCount), encodedSample);
                        // The MP3 recorder gets the raw mixed bytes only for buffers the encoder
                        // produced output for.
                        _recorder?.Send(data);
                    }

                }
                catch (PortAudioException e)
                {
                    SentrySdk.CaptureException(e);
                    _logger.PrintExceptionDetails(e);
                    _logger.Info($"Error code: {e.ErrorCode}");
                    switch (e.ErrorCode)
                    {
                        // These codes wait 300 ms and retry, overflow is ignored, and other codes
                        // are reported while the loop continues.
                        case ErrorCode.UnanticipatedHostError:
                        case ErrorCode.InsufficientMemory:
                        case ErrorCode.DeviceInfoNull:
                            Thread.Sleep(300);
                            break;
                        case ErrorCode.InputOverflowed:
                            break;
                        default:
                            OnAudioSourceError?.Invoke($"Audio Task Error, code = {e.ErrorCode}.");
                            break;
                    }
                }
            }

            _inputAudioDevice.Close();
            _loopbackAudioDevice?.Close();
            _macLoopbackAudioDevice?.Close();
            isActivated = false;
            isPaused = false;
        }

        private static double RmsDbfsFromInt16(short[] samples, double floorDb = -80.0)
        {
            // Empty or null input reports the floor, −80 dBFS by default.
            if (samples is null || samples.Length == 0) return floorDb;

            double sum = 0;
            for (int i = 0; i < samples.Length; i++)
            {
                // Dividing by 32768 maps −32768 to −1.0, so full scale reads 0 dBFS.
                double v = samples[i] / 32768.0;      // int16 → [-1, 1]
                sum += v * v;
            }
            double rms = Math.Sqrt(sum / samples.Length);
            if (rms <= 0) return floorDb;

            // E.g. every sample at 16384 gives RMS 0.5, and 20 × log10(0.5) ≈ −6.02 dBFS; silence
            // already returned the floor above.
            double db = 20.0 * Math.Log10(rms);        // dBFS（0 為滿刻度，越小越靜）
            if (double.IsNaN(db) || double.IsInfinity(db)) return floorDb;
            // Levels quieter than the floor are clamped to it.
            return Math.Max(db, floorDb);              // 下限夾住
        }

        private static bool HasEnoughDiskSpace(string path, long thresholdBytes)
        {
            try
            {
                var driveInfo = new System.IO.DriveInfo(Path.GetDirectoryName(path)!);
                // Strictly greater, so free space exactly at the threshold counts as not enough.
                return driveInfo.AvailableFreeSpace > thresholdBytes;
            }
            catch
            {
                // Any failure, such as a path with no directory part, counts as enough space.
                return true; // 讀取失敗時不要影響錄音流程
            }
        }
    }
}
