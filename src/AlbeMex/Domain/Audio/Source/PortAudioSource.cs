/*
 * Captures microphone audio, mixes it with system playback when a loopback device exists, encodes
 * it and raises the result as a SIPSorcery audio source. The constructor selects the encoder's
 * first supported format and creates the devices at its clock rate. StartAudio spawns a background
 * thread whose loop reads the microphone, reads the loopback device if there is one, mixes,
 * encodes, raises OnAudioSourceEncodedSample and forwards the mixed bytes to the optional
 * recorder. PauseAudio, ResumeAudio and CloseAudio only flip flags that the loop polls, so the
 * devices are opened and closed on the loop thread itself.
 */
using AlbeMex.Domain.Audio.Device;
using AlbeMex.Domain.Audio.Recorder;
using AlbeMex.Services;
using AlbeMex.Utils;
using PortAudioSharp;
using Sentry;
using SIPSorceryMedia.Abstractions;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace AlbeMex.Domain.Audio.Source
{
    public class PortAudioSource : IAudioSource
    {
        public bool IsInputAudioDeviceDenoise
        {
            get => _inputAudioDevice.IsDenoised;
            set => _inputAudioDevice.IsDenoised = value;
        }

        public bool IsLoopbackAudioDeviceDenoise
        {
            get => _loopbackAudioDevice != null && _loopbackAudioDevice.IsDenoised;
            set
            {
                if (_loopbackAudioDevice != null)
                    _loopbackAudioDevice.IsDenoised = value;
            }
        }

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event EncodedSampleDelegate OnAudioSourceEncodedSample = delegate { };
        public event RawAudioSampleDelegate OnAudioSourceRawSample = delegate { };
        public event SourceErrorDelegate OnAudioSourceError = delegate { };

        private readonly LoggerService _logger = App.Logger;
        private readonly InputAudioDevice _inputAudioDevice;
        private readonly LoopbackAudioDevice? _loopbackAudioDevice;
        private readonly MacLoopbackAudioDevice? _macLoopbackAudioDevice;
        private readonly IAudioRecorder? _recorder;

        protected MediaFormatManager<AudioFormat> formatManager;
        protected IAudioEncoder encoder;
        protected bool isActivated;
        protected bool isPaused;

        public PortAudioSource(int selectedInputDevice, IAudioEncoder encoder, IAudioRecorder? recorder=null)
        {
            this.encoder = encoder;
            _recorder = recorder;
            formatManager = new MediaFormatManager<AudioFormat>(encoder.SupportedFormats);
            formatManager.SetSelectedFormat(encoder.SupportedFormats[0]);
            // Mono capture at the selected format's clock rate.
            _inputAudioDevice = new InputAudioDevice(selectedInputDevice, formatManager.SelectedFormat.ClockRate, 1);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Windows loopback capture, mono at the same clock rate as the microphone so the
                // two buffers can be mixed.
                _loopbackAudioDevice = new LoopbackAudioDevice(-1, formatManager.SelectedFormat.ClockRate, 1);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // 目前配置可以成功獲取系統聲音
                // 推測可以從輸入中匹配到音頻環回裝置
                for (var i = 0; i < PortAudio.DeviceCount; i++)
                {
                    // Uses the first PortAudio device whose display name contains "SystemAudio";
                    // if none matches, only the microphone is captured.
                    if (PortAudio.GetDeviceInfo(i).DisplayName.Contains("SystemAudio"))
                    {
                        _macLoopbackAudioDevice = new MacLoopbackAudioDevice(i, formatManager.SelectedFormat.ClockRate, 1);
                        break;
                    }
                }
            }
        }

        public List<AudioFormat> GetAudioSourceFormats()
        {
            return formatManager.GetSourceFormats();
        }

        public void SetAudioSourceFormat(AudioFormat audioFormat)
        {
            formatManager.SetSelectedFormat(audioFormat);
        }

        public void RestrictFormats(Func<AudioFormat, bool> filter)
        {
            formatManager.RestrictFormats(filter);
        }

        public bool IsAudioSourcePaused()
        {
            return isPaused;
        }

        public bool HasEncodedAudioSubscribers()
        {
            // Because the event starts with an empty handler, this returns true even when nothing
            // has subscribed.
            return OnAudioSourceEncodedSample != null;
        }

        /// <summary>
        /// this call should always return immediately.
        /// </summary>
        public Task StartAudio()
        {
            if (isActivated)
            {
                return Task.CompletedTask;
            }

            // Set before the thread starts, so a second StartAudio returns early instead of
            // spawning another loop.
            isActivated = true;
            _recorder?.Start();
            new Thread(StartAudioTask) { IsBackground = true }.Start();
            return Task.CompletedTask;
        }
        private void StartAudioTask()
        {
            // Covers CloseAudio having run between StartAudio and this thread actually starting.
            if (!isActivated) return;
            isPaused = false;
            _inputAudioDevice.Open();
            _loopbackAudioDevice?.Open();
            _macLoopbackAudioDevice?.Open();
            // Runs until CloseAudio clears isActivated; each pass handles one buffer.
            while (isActivated)
            {
                try
                {
                    if (isPaused)
                    {
                        // While paused the devices stay open but are not read, and the flag is
                        // polled every 15 ms.
                        Thread.Sleep(15);
                        continue;
                    }

                    Task<byte[]> task = Task.Run(_inputAudioDevice.ReadTask);
                    // Blocks this thread until the microphone read completes.
                    byte[] inputBuffer = task.GetAwaiter().GetResult();
                    // Without a loopback device, the microphone buffer is passed as both arguments
                    // to the mixer.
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
                    // Rounds up so an odd byte count still fits; e.g. 1920 bytes give 960 samples
                    // and 1921 give 961.
                    var pcm = new short[(int)Math.Ceiling(0.5 * data.Length)];
                    // Reinterprets the mixed bytes as 16-bit samples in machine byte order.
                    Buffer.BlockCopy(data, 0, pcm, 0, data.Length);
                    var encodedSample = encoder.EncodeAudio(pcm, formatManager.SelectedFormat);
                    
                    if (encodedSample != null)
                    {
                        // The duration argument is samples per channel; e.g. 960 mono samples give
                        // 960.
                        OnAudioSourceEncodedSample?.Invoke((uint)(pcm.Length / formatManager.SelectedFormat.ChannelCount), encodedSample);
                        // The recorder receives the raw mixed bytes, and only for buffers the
                        // encoder produced output for.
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
                        // These codes wait 300 ms and retry, overflow is ignored, and any other
                        // code is reported through OnAudioSourceError. In every case the loop
                        // keeps running.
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
            
            // Devices close on the loop thread after it exits, and the flags reset so StartAudio
            // can start a new loop.
            _inputAudioDevice.Close();
            _loopbackAudioDevice?.Close();
            _macLoopbackAudioDevice?.Close();
            isActivated = false;
            isPaused = false;
        }



        public Task PauseAudio()
        {
            isPaused = true;
            return Task.CompletedTask;
        }

        public Task ResumeAudio()
        {
            isPaused = false;
            return Task.CompletedTask;
        }

        public Task CloseAudio()
        {
            if (!isActivated)
            {
                return Task.CompletedTask;
            }
            // Only signals the loop, so this returns before capture has actually stopped.
            isActivated = false;
            return Task.CompletedTask;
        }

        public void ExternalAudioSourceRawSample(AudioSamplingRatesEnum samplingRate, uint durationMilliseconds, short[] sample)
        {
            throw new NotSupportedException();
        }
    }
}
