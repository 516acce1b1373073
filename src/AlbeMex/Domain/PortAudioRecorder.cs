/*
 * Records the default PortAudio input device into memory. On StopAndSave it writes the audio as a
 * WAV file, converts that to MP3 and deletes the WAV. A state field guarded by _stateLock moves
 * between Idle, Recording and Paused. Start opens a blocking stream and launches ReadLoop on the
 * thread pool, and ReadLoop appends each filled buffer to _pcmBuffer. Pause and Continue stop and
 * restart the stream and flip the volatile _isPaused flag that ReadLoop polls. StopAndSave,
 * StopWithoutSave and Dispose cancel the loop, close the stream and return the state to Idle; the
 * folder comes from AppDataBase.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using AlbeMex.Models;
using PortAudioSharp;
using ErrorCode = PortAudioSharp.ErrorCode;
using Stream = System.IO.Stream;

namespace AlbeMex.Domain
{
    public class PortAudioRecorder : AppDataBase, IDisposable
    {
        // ====== 狀態列舉 ======
        private enum RecorderState { Idle, Recording, Paused }

        private readonly object _stateLock = new object();
        private RecorderState _state = RecorderState.Idle;
        /// <summary>
        /// Volatile because ReadLoop reads it on a thread-pool thread without taking _stateLock.
        /// </summary>
        private volatile bool _isPaused = false;
        

        // ====== 欄位 ======
        public int SampleRate { get; init; } = 48000;
        public int Channels { get; init; } = 2;
        /// <summary>
        /// Frames per blocking read; with Int16 stereo, 512 frames are 2048 bytes.
        /// </summary>
        public int FramesPerBuffer { get; init; } = 512;

        private IntPtr _stream = IntPtr.Zero;
        /// <summary>
        /// Holds all captured PCM for the current take; it is replaced on each Start, save and
        /// discard.
        /// </summary>
        private MemoryStream _pcmBuffer = new();
        private CancellationTokenSource? _cts;

        // ====== 對外 API（Start / StopAndSave / StopWithoutSave / Dispose）======

        /// <summary>
        /// 開始採集：開流、啟動讀取任務。
        /// 已在「暫停中」時，Start() 會改走 Continue() 行為（恢復）。
        /// </summary>
        public void Start()
        {
            lock (_stateLock)
            {
                if (_state == RecorderState.Paused)
                {
                    // Continue takes _stateLock again, which works because a C# lock is reentrant
                    // on the same thread.
                    Continue();      // 恢復
                    return;
                }

                if (_state == RecorderState.Recording)
                    return;          // 已經在錄

                int inChannels = Channels;   // 輸入：2
                int outChannels = 0;         // 輸出：0（無輸出）
                SampleFormat sampleFormat = SampleFormat.Int16;

                // A null callback and null user data open the stream in blocking mode, so ReadLoop
                // pulls data with Pa_ReadStream; zero output channels make it input-only.
                var err = Native.Pa_OpenDefaultStream(
                    out _stream,
                    inChannels,
                    outChannels,
                    sampleFormat,
                    SampleRate,
                    (uint)FramesPerBuffer,
                    IntPtr.Zero,
                    IntPtr.Zero);

                // A failure throws before the state changes, so the state stays Idle.
                if (err != ErrorCode.NoError)
                    throw new Exception($"Pa_OpenDefaultStream failed: {err}");

                err = Native.Pa_StartStream(_stream);
                if (err != ErrorCode.NoError)
                    throw new Exception($"Pa_StartStream failed: {err}");

                _cts = new CancellationTokenSource();
                // A fresh buffer for each take discards anything left from a previous recording.
                _pcmBuffer = new MemoryStream();
                _isPaused = false;
                _state = RecorderState.Recording;

                _ = Task.Run(() => ReadLoop(_cts.Token));
            }
        }

        /// <summary>
        /// 暫停採集：停止輸入流以暫停設備，但不中止 ReadLoop（由暫停旗標控制 I/O）。
        /// </summary>
        public void Pause()
        {
            lock (_stateLock)
            {
                if (_state != RecorderState.Recording || _stream == IntPtr.Zero)
                    return;

                // 停住音訊流；ReadLoop 會看到 _isPaused=true 而空轉等待
                try { Native.Pa_StopStream(_stream); } catch { /* ignore */ }

                // Set even if stopping the stream failed, since stop errors are ignored above.
                _isPaused = true;
                _state = RecorderState.Paused;
                App.Logger.Info("錄製已暫停。");
            }
        }

        /// <summary>
        /// 恢復採集：重新啟動輸入流；ReadLoop 會從下一個 buffer 開始繼續寫入緩衝區。
        /// </summary>
        private void Continue()
        {
            lock (_stateLock)
            {
                if (_state != RecorderState.Paused || _stream == IntPtr.Zero)
                    return;

                var err = Native.Pa_StartStream(_stream);
                // On failure the state stays Paused, and the exception reaches the caller of
                // Start.
                if (err != ErrorCode.NoError)
                    throw new Exception($"Pa_StartStream (continue) failed: {err}");

                _isPaused = false;
                _state = RecorderState.Recording;
                App.Logger.Info("錄製已繼續。");
            }
        }

        /// <summary>
        /// 持續從音訊後端讀取 PCM int16 寫入記憶體。
        /// 每個 buffer 前先做「暫停判斷」。
        /// </summary>
        private void ReadLoop(CancellationToken token)
        {
            int bytesPerSample = 2; // int16
            int frameCount = FramesPerBuffer;
            // E.g. 512 frames × (2 bytes × 2 channels) = 2048 bytes per read.
            int bytesPerBuffer = frameCount * (bytesPerSample * Channels);
            var buffer = new byte[bytesPerBuffer];
            GCHandle handle = default;

            try
            {
                // Pinned so the native read can write into the managed array at one fixed address
                // for the whole loop; the handle is freed in finally.
                handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                var ptr = handle.AddrOfPinnedObject();

                while (!token.IsCancellationRequested)
                {
                    // 暫停時等待，不造成 CPU 滿載
                    if (_isPaused)
                    {
                        Thread.Sleep(15);
                        continue;
                    }

                    // Blocks until frameCount frames are available.
                    var err = Native.Pa_ReadStream(_stream, ptr, (ulong)frameCount);
                    if (err == ErrorCode.NoError)
                    {
                        // Only successful reads are stored, and each writes the whole buffer.
                        _pcmBuffer.Write(buffer, 0, bytesPerBuffer);
                    }
                    else
                    {
                        // 若裝置短暫忙碌或錯誤碼回傳，稍作退讓避免 100% CPU
                        Thread.Sleep(5);
                    }
                }
            }
            finally
            {
                if (handle.IsAllocated) handle.Free();
            }
        }
        
        /// <summary>
        /// 停止並輸出 WAV 檔，轉成 MP3 後刪除 WAV，最終回傳 MP3 路徑。
        /// </summary>
        public async Task<(string filePath, double durationSec, UInt64 sizeBytes)> StopAndSave()
        {
            // Nothing to save when Start never ran or a stop has already cleared both.
            if (_cts == null && _stream == IntPtr.Zero)
                return ("", 0.0,0);

            string? folder = Path.Combine(BaseFolderPath, "recordings");
            AppDataBase.CreateFolderIfNotExists(folder);
            // The WAV and MP3 share one Unix-millisecond timestamp name.
            string filename = $"{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}";
            string wavPath = Path.Combine(folder, "pa_" + filename + ".wav");
            string mp3Path = Path.Combine(folder, "pa_" + filename + ".mp3");
            _cts?.Cancel();                 // 停止讀取迴圈
            // Gives ReadLoop 50 ms to see the cancellation before the stream is stopped and
            // closed.
            Thread.Sleep(50);               // 給 ReadLoop 時間結束
            if (_stream != IntPtr.Zero)
            {
                try { Native.Pa_StopStream(_stream); } catch { /* ignore */ }
                try { Native.Pa_CloseStream(_stream); } catch { /* ignore */ }
                _stream = IntPtr.Zero;
            }

            var pcmData = _pcmBuffer.ToArray();
            const int bytesPerSample = 2; // Int16
            int bytesPerSecond = SampleRate * Channels * bytesPerSample;
            // E.g. 48000 Hz × 2 channels × 2 bytes = 192000 bytes per second, so 960000 bytes give
            // 5.0 s. Paused time is excluded because nothing was written then.
            double durationSec = bytesPerSecond > 0 ? (double)pcmData.Length / bytesPerSecond : 0.0;

            using (var fs = new FileStream(wavPath, FileMode.Create, FileAccess.Write))
            {
                // The header goes first with the known data length, followed by the raw PCM.
                WriteWavHeader(fs, pcmData.Length, Channels, SampleRate, 16);
                fs.Write(pcmData, 0, pcmData.Length);
                fs.Flush();
            }

            _pcmBuffer.Dispose();
            _pcmBuffer = new MemoryStream();
            _cts?.Dispose();
            _cts = null;

            ulong sizeBytes = 0;		
            try
            {
                // The WAV is deleted only after conversion returns. On failure the error is
                // logged, the size stays 0, and mp3Path is still returned.
                await Domain.Audio.FFmpegAudio.FFmpegAudio.ConvertWavToMp3Async(wavPath, mp3Path, 128);
                File.Delete(wavPath);
                if (File.Exists(mp3Path))
                    sizeBytes = (ulong)new FileInfo(mp3Path).Length;
                App.Logger.Info("轉檔完成：" + mp3Path);

            }
            catch (Exception ex)
            {
                App.Logger.Error("轉檔失敗：" + ex.Message);
            }

            // 重置狀態
            lock (_stateLock)
            {
                _isPaused = false;
                _state = RecorderState.Idle;
            }

            return (mp3Path, durationSec,sizeBytes);
        }

        /// <summary>
        /// 停止採集但不寫檔（若錄音過短時使用）。
        /// 會關閉裝置、清緩衝、並重置狀態。
        /// </summary>
        public void StopWithoutSave()
        {
            try
            {
                if (_cts == null && _stream == IntPtr.Zero) return;

                _cts?.Cancel();
                // Same 50 ms grace for ReadLoop as in StopAndSave.
                Thread.Sleep(50);

                if (_stream != IntPtr.Zero)
                {
                    try { Native.Pa_StopStream(_stream); } catch { }
                    try { Native.Pa_CloseStream(_stream); } catch { }
                    _stream = IntPtr.Zero;
                }

                _cts?.Dispose();
                _cts = null;

                // Captured audio is dropped here rather than written.
                _pcmBuffer.Dispose();
                _pcmBuffer = new MemoryStream();

                lock (_stateLock)
                {
                    _isPaused = false;
                    _state = RecorderState.Idle;
                }

                App.Logger.Info("錄製已終止，暫存音訊已丟棄（未寫入檔案）。");
            }
            catch (Exception ex)
            {
                App.Logger.Error("StopWithoutSave 失敗：" + ex.Message);
            }
        }

        /// <summary>
        /// 手動寫入 WAV 檔頭（PCM Int16, little-endian）。
        /// </summary>
        private void WriteWavHeader(Stream s, int pcmByteCount, int channels, int sampleRate, int bitsPerSample)
        {
            // E.g. 48000 × 2 × 16 / 8 = 192000 bytes per second, and a block align of 4 bytes per
            // frame.
            int byteRate = sampleRate * channels * bitsPerSample / 8;
            short blockAlign = (short)(channels * bitsPerSample / 8);

            // leaveOpen keeps the FileStream open for the PCM written after the header.
            // BinaryWriter writes integers little-endian, and these ASCII chars as one byte each
            // in UTF-8.
            using var bw = new BinaryWriter(s, System.Text.Encoding.UTF8, leaveOpen: true);
            bw.Write(new char[] { 'R', 'I', 'F', 'F' });
            // The RIFF size counts everything after its first 8 bytes: the remaining 36 header
            // bytes plus the data.
            bw.Write(36 + pcmByteCount);
            bw.Write(new char[] { 'W', 'A', 'V', 'E' });
            bw.Write(new char[] { 'f', 'm', 't', ' ' });
            bw.Write(16);                 // fmt chunk size
            bw.Write((short)1);           // PCM format
            bw.Write((short)channels);
            bw.Write(sampleRate);
            bw.Write(byteRate);
            bw.Write(blockAlign);
            bw.Write((short)bitsPerSample);
            bw.Write(new char[] { 'd', 'a', 't', 'a' });
            bw.Write(pcmByteCount);
        }

        // === 釋放資源 ===
        public void Dispose()
        {
            try
            {
                if (_cts != null)
                {
                    _cts.Cancel();
                    _cts.Dispose();
                }

                if (_stream != IntPtr.Zero)
                {
                    try { Native.Pa_StopStream(_stream); } catch { }
                    try { Native.Pa_CloseStream(_stream); } catch { }
                    // Pa_Terminate is called only when a stream is still open at this point.
                    try { Native.Pa_Terminate(); } catch { }
                    _stream = IntPtr.Zero;
                }

                _pcmBuffer.Dispose();
            }
            catch { }
            finally
            {
                // The state resets even if cleanup threw.
                lock (_stateLock)
                {
                    _isPaused = false;
                    _state = RecorderState.Idle;
                }
            }
        }
    }
}
