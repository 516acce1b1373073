/*
 * Runs one speech-recognition streaming session over WebRTC. Start builds a peer connection with a
 * data channel and an Opus audio track fed from a PortAudio device, waits for ICE gathering, then
 * creates a meeting on the backend and posts the local offer to get the remote description.
 * Results arrive as JSON text on data channels opened by the remote side and are raised through
 * OnMessageResult. ICE, data channel, audio source and negotiation failures are raised through
 * OnSpeechError. Capture starts only when the connection reports connected, and Close stores the
 * recorder's duration for billing and clears the session so Start can run again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Concentus.Enums;
using Concentus.Structs;
using Flurl;
using AlbeMex.Domain.Audio.Encoder;
using AlbeMex.Domain.Audio.Recorder;
using AlbeMex.Domain.Audio.Source;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Utils;
using Sentry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SIPSorcery.Net;
using System.Threading.Tasks;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Overlays;
using SIPSorceryMedia.Abstractions;
using PaInput = AlbeMex.Domain.Audio.Source.PortAudioSource;

namespace AlbeMex.Domain;

public class AsrSession
{
    #region Private Members
    
    private readonly int _inputDevice;
    private readonly string _filename;
    private readonly string[] _sourceLanguages;
    private readonly LanguageMode _languageMode;
    private readonly IValvaTorpiService _valvaTorpiService;
    private readonly ILocalStorageService _localStorageService;
    private readonly GlobalStateModel _globalState;
    private readonly INavigationManager _navigationManager;
    private readonly ExceptionHandler _exceptionHandler;
    /// <summary>
    /// Caps the retry round index, not the number of calls: rounds 0 to 3 each retry, so there are
    /// at most five stream-meeting calls in total.
    /// </summary>
    private const int MaxRetryRounds = 3;

    private readonly LoggerService _logger;
    private readonly WavFileRecorder _recorder;
    private RTCPeerConnection? _peerConnection;
    private PortAudioSource? _audioSource;
    private bool _isStart = false;
    /// <summary>
    /// Only these responses are retried (423, 500, 502, 503); any other status, or a failure with
    /// no status, is rethrown at once.
    /// </summary>
    private readonly List<System.Net.HttpStatusCode> _needRetryStatus = [
        System.Net.HttpStatusCode.Locked, 
        System.Net.HttpStatusCode.InternalServerError, 
        System.Net.HttpStatusCode.BadGateway, 
        System.Net.HttpStatusCode.ServiceUnavailable];
    
    #endregion

    #region Public Members

    public event LoadedDelegate? OnLoaded;
    public event MessageResultDelegate? OnMessageResult;
    public event SpeechErrorDelegate? OnSpeechError;

    /// <summary>
    /// Read by Close to decide whether there is a recording worth caching for billing.
    /// </summary>
    public int RecordDuration => _recorder.Duration;
    public bool IsInputAudioDeviceDenoise
    {
        // False until Start has created the audio source, and the setter below is silently ignored
        // before then.
        get => _audioSource?.IsInputAudioDeviceDenoise ?? false;
        set
        {
            if (_audioSource != null)
            {
                _audioSource.IsInputAudioDeviceDenoise = value;
            }
        }
    }
    public bool IsLoopbackAudioDeviceDenoise
    {
        get => _audioSource?.IsLoopbackAudioDeviceDenoise ?? false;
        set
        {
            if (_audioSource != null)
            {
                _audioSource.IsLoopbackAudioDeviceDenoise = value;
            }
        }
    }
    /// <summary>
    /// Zero until Negotiate creates the meeting; the stream-meeting calls and the duration increase
    /// in Start both depend on it being set first.
    /// </summary>
    public int MeetingId { get; private set; }
    #endregion

    #region Construct and Initialize
    
    public AsrSession(int inputDevice, string filename, string[] sourceLanguages, LanguageMode languageMode,
        IValvaTorpiService valvaTorpiService,  ILocalStorageService localStorageService, GlobalStateModel globalState,
        INavigationManager navigationManager, ExceptionHandler exceptionHandler)
    {
        _inputDevice = inputDevice;
        _filename = filename;
        _sourceLanguages = sourceLanguages;
        _languageMode = languageMode;
        _valvaTorpiService = valvaTorpiService;
        _localStorageService = localStorageService;
        _globalState = globalState;
        _navigationManager = navigationManager;
        _exceptionHandler = exceptionHandler;
        _logger = App.Logger;
        // 48 kHz, 2 channels, 16 bits, matching the Opus encoder built in CreateAudioSource.
        _recorder = new(48000, 2, 16);
    }

    public void Start(LoadingViewManager loadingViewManager)
    {
        Task.Run(async () =>
        {
            // Set before any awaited setup so that a second Start returns early; only Close clears
            // it again.
            if (_isStart) return;
            _isStart = true;
            
            // When a connection is still around, its audio and connection are shut down before a
            // fresh one replaces it.
            if (_peerConnection != null)
            {
                _audioSource?.CloseAudio();
                _peerConnection.Close("Restart");
            }
            loadingViewManager.SetMessage("Creating data channel...");
            // Order matters: the data channel and audio track must be on the connection before
            // Negotiate creates the offer, so that the offer describes both.
            _peerConnection = InitPeerConnection();
            _peerConnection = await CreateDataChannel(_peerConnection);
            _peerConnection = CreateAudioSource(_peerConnection, _inputDevice);

            var iceChannel = _peerConnection.GetRtpChannel();
            // Polls every millisecond until gathering finishes, so the offer sent to the backend
            // is made only after all candidates are known.
            while (iceChannel.IceGatheringState != RTCIceGatheringState.complete)
            {
                await Task.Delay(1);
            }

            loadingViewManager.SetMessage("Negotiating in an ASR session...");
            // A false result means the error was already reported or the user was logged out, so
            // nothing starts and OnLoaded is not raised.
            if (await Negotiate(_peerConnection))
            {
                loadingViewManager.SetMessage("ASR session peer connection start...");
                await _peerConnection.Start();
                
                OnLoaded?.Invoke();

                // Runs through the exception handler so that a failure is reported under
                // IncreaseDurationFail with the meeting ID instead of escaping the background
                // task.
                await _exceptionHandler.TryExecuteAsync(async ()
                    => await _valvaTorpiService.IncreaseMeetingDurationAsync(MeetingId,
                        new IncreaseMeetingDurationRequestModel { Duration = 1 }),
                    ErrorCode.IncreaseDurationFail, $"Meeting ID: {MeetingId}, duration: 1");
            }
        });
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Uses a public STUN server plus the configured TURN server from app settings, with all
    /// transport types allowed.
    /// </summary>
    private RTCPeerConnection InitPeerConnection()
    {
        RTCConfiguration configuration = new()
        {
            iceServers =
            [
                new RTCIceServer { urls = "stun:stun.l.google.com:19302" },
                new RTCIceServer
                {
                    urls = App.AppSettings.RtcIceServer.Urls,
                    username = App.AppSettings.RtcIceServer.UserName,
                    credential = App.AppSettings.RtcIceServer.Credential,
                }
            ],
            iceTransportPolicy = RTCIceTransportPolicy.all,
            iceCandidatePoolSize = 1
        };
        var pc = new RTCPeerConnection(configuration);
        // On failure the connection is closed and the error raised; CreateAudioSource adds a
        // second handler to this same event for starting and stopping audio.
        pc.onconnectionstatechange += state =>
        {
            if (state == RTCPeerConnectionState.failed)
            {
                pc.Close("ICE Disconnection");
                OnSpeechError?.Invoke(new AppException(
                    $"ICE Disconnection", ErrorCode.PageRecordRTCPeerConnectionFailed));
            }
        };
        return pc;
    }
    
    private async Task<RTCPeerConnection> CreateDataChannel(RTCPeerConnection pc)
    {
        // Result channels are opened by the remote side, so handlers are attached in ondatachannel
        // rather than on the local channel.
        pc.ondatachannel += remoteDataChannel =>
        {
            remoteDataChannel.onerror += error =>
                OnSpeechError?.Invoke(new AppException(
                    $"Data Channel[{remoteDataChannel.label}] error: {error}", ErrorCode.PageRecordAsrDataChannel));

            remoteDataChannel.onmessage += (dc, type, data) =>
            {
                // Binary payloads are ignored; a string payload that is not a JSON object makes
                // JObject.Parse throw inside this handler.
                if (type == DataChannelPayloadProtocols.WebRTC_String)
                {
                    var message = JObject.Parse(System.Text.Encoding.UTF8.GetString(data));
                    App.Logger.Info($"onmessage data = {message}");
                    OnMessageResult?.Invoke(message);
                }
            };
        };
        // The local "request" channel is what puts a data channel into the offer; messages are not
        // read from it here.
        await pc.createDataChannel("request");
        return pc;
    }

    private RTCPeerConnection CreateAudioSource(RTCPeerConnection pc, int inputDevice)
    {
        IAudioEncoder opusAudioEncoder = new OpusAudioEncoder(48000, 2);
        _audioSource = new PaInput(inputDevice, opusAudioEncoder, _recorder);
        // Each encoded sample goes straight to the connection's audio stream.
        _audioSource.OnAudioSourceEncodedSample += pc.SendAudio;
        _audioSource.OnAudioSourceError += error =>
            OnSpeechError?.Invoke(new AppException(
                $"Audio Source error: {error}", ErrorCode.PageRecordAsrAudioSource));
        
        // Windows no EFFECT_AEC, EFFECT_NS and EFFECT_AGC, so we need to disable it.
        // http://learn.microsoft.com/en-us/windows/win32/coreaudio/voice-capture-dsp-effects#windows-dsp-voice-capture-effects
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
        {
            _audioSource.IsInputAudioDeviceDenoise = false;
            _audioSource.IsLoopbackAudioDeviceDenoise = false;
        }
        
        pc.addTrack(new MediaStreamTrack(_audioSource.GetAudioSourceFormats()));
        // Takes the first negotiated format, so the order of formats in the remote answer decides
        // the encoding used.
        pc.OnAudioFormatsNegotiated += formats =>
            _audioSource.SetAudioSourceFormat(formats[0]);
        
        pc.onconnectionstatechange += async state =>
        {
            if (state == RTCPeerConnectionState.connected)
            {
                _logger.Info("Audio Source start with connection connected.");
                await _audioSource.StartAudio();
            }
            else if (state == RTCPeerConnectionState.closed)
            {
                _logger.Info("Audio Source close with connection closed.");
                await _audioSource.CloseAudio();
            }
        };
        return pc;
    }

    private async Task<bool> Negotiate(RTCPeerConnection pc)
    {
        // The offer is set locally before the backend is called; the backend's reply supplies the
        // remote side.
        RTCSessionDescriptionInit offer = pc.createOffer();
        await pc.setLocalDescription(offer);

        StreamMeetingModel stream;
        try
        {
            var meeting = await _valvaTorpiService.CreateMeetingAsync(new CreateMeetingRequestModel
            {
                UploadMethod = _languageMode == LanguageMode.Bilingual ?
                    UploadMethod.File : UploadMethod.Stream,
                Duration = 0,
                Name = Path.GetFileNameWithoutExtension(_filename),
            }, _localStorageService.Data.WorkspaceAlias);
            // Must be assigned before CreateStreamMeetingWithBackoff, which sends MeetingId with
            // its request.
            MeetingId = meeting.Id;
            stream = await CreateStreamMeetingWithBackoff(offer);
        }
        catch (RefreshTokenException ex)
        {
            // An expired login is logged at info level and ends in a forced logout without raising
            // OnSpeechError.
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);
            await _navigationManager.ForceLogoutAsync();
            return false;
        }
        catch (Exception ex)
        {
            _logger.PrintExceptionDetails(ex);
            OnSpeechError?.Invoke(new AppException($"csdOfferService error: {ex.Message}",
                ErrorCode.PageRecordCsdOfferService, ex));
            return false;
        }
        
        // The backend's reply is read from a field named Offer; its type string must match an
        // RTCSdpType member name, and Enum.TryParse compares case-sensitively here.
        var stringType = stream.Offer.Type;
        if (!Enum.TryParse<RTCSdpType>(stringType, out RTCSdpType offerType))
        {
            OnSpeechError?.Invoke(new AppException($"Peer Connection get unknown offer type: {stringType}",
                ErrorCode.PageRecordAsrNegotiate));
            return false;
        }
        
        var result = pc.setRemoteDescription(new RTCSessionDescriptionInit
            { type = offerType, sdp = stream.Offer.SDP });
        // Any result other than OK is reported and stops the start-up, so the connection is never
        // started.
        if (result != SetDescriptionResultEnum.OK)
        {
            AppException exception = new($"Peer Connection set Remote Description error: {result}",
                ErrorCode.PageRecordAsrNegotiate);
            OnSpeechError?.Invoke(exception);
            return false;
        }
        
        return true;
    }

    public async Task<StreamMeetingModel> CreateStreamMeetingWithBackoff(RTCSessionDescriptionInit offer, int retryRound = 0)
    {
        var alias = _localStorageService.Data.WorkspaceAlias;
        try
        {
            // The bidirectional request uses the same language list for auto-detection and for
            // translation targets.
            if (_languageMode == LanguageMode.Bilingual)
            {
                return await _valvaTorpiService.CreateStreamMeetingBidiAsync(MeetingId,
                    new CreateStreamMeetingBidiRequestModel
                    {
                        Offer = new CreateStreamMeetingBidiRequestModel.OfferModel
                        {
                            SDP = offer.sdp,
                            Type = offer.type.ToString()
                        },
                        Options = new CreateStreamMeetingBidiRequestModel.OptionsModel
                        {
                            AutoDetectSourceLanguages = _sourceLanguages,
                            TargetLanguages = _sourceLanguages,
                        }
                    }, alias);
            }

            return await _valvaTorpiService.CreateStreamMeetingAsync(MeetingId,
                new CreateStreamMeetingRequestModel
                {
                    Offer = new CreateStreamMeetingRequestModel.OfferModel
                    {
                        SDP = offer.sdp,
                        Type = offer.type.ToString()
                    },
                    Options = new CreateStreamMeetingRequestModel.OptionsModel
                    {
                        SourceLanguages = _sourceLanguages
                    }
                }, alias);
        }
        catch (RefreshTokenException ex)
        {
            SentrySdk.CaptureMessage(ex.Message, SentryLevel.Info);
            await _navigationManager.ForceLogoutAsync();
            // Rethrown after logout so the caller stops negotiating.
            throw;
        }
        catch (System.Net.Http.HttpRequestException jsonException)
        {
            Exception exception = new(
                $"meeting ID: {MeetingId}, " +
                $"source languages: {string.Join(", ", _sourceLanguages)}, " +
                $"workspace alias: {alias}, " +
                $"retry round / max retry round: {retryRound} / {MaxRetryRounds}", jsonException);
            SentrySdk.CaptureException(exception);
            _logger.PrintExceptionDetails(exception);
            // Worked example: a 503 at round 0 waits 2 s and retries as round 1, then waits 4 s, 8
            // s and 16 s. A failure at round 4 fails the round 4 <= 3 check and is rethrown, after
            // about 30 s of waiting in total.
            if (jsonException.StatusCode != null &&
                _needRetryStatus.Contains((System.Net.HttpStatusCode)jsonException.StatusCode) &&
                retryRound <= MaxRetryRounds)
            {
                var nextRound = retryRound + 1;
                // Delay is 2^(round+1) seconds, computed from the next round number.
                await Task.Delay((int)Math.Pow(2, nextRound) * 1000);
                return await CreateStreamMeetingWithBackoff(offer, nextRound);
            }
            
            throw;
        }
    }
    
    #endregion

    #region Public Methods

    public Task Pause()
    {
        // Before Start has created the audio source this returns a completed task and does
        // nothing.
        return _audioSource?.PauseAudio() ?? Task.CompletedTask;
    }

    public Task Resume()
    {
        return _audioSource?.ResumeAudio() ?? Task.CompletedTask;
    }

    public Task Close()
    {
        // The recorder is closed first so RecordDuration is read after recording has finished.
        _recorder.Close();
        _peerConnection?.Close("Normal");
        _peerConnection = null;
        _audioSource?.CloseAudio();
        // Clearing the flag lets a later Start build a new connection.
        _isStart = false;
        
        // Meeting info is cached only when billing has started and something was recorded, marked
        // ReadyToSetDuration with both the file duration and the post-processor's meeting
        // duration.
        if (_globalState.IsStartBilling && RecordDuration > 0)
        {
            var meetingCacheModel = _localStorageService.Data.CurrentMeetingInfo;
            meetingCacheModel.Status = MeetingCacheStatus.ReadyToSetDuration;
            meetingCacheModel.RecordFileDuration = RecordDuration;
            meetingCacheModel.MeetingDuration = MeetingPostProcessor.CurrentDuration;
            _localStorageService.SetData(currentMeetingInfo: meetingCacheModel);
        }

        // The session is detached from the app and billing is turned off whether or not the cache
        // was written.
        App.CurrentAsrSession = null;
        _globalState.IsStartBilling = false;
        return Task.CompletedTask;
    }

    #endregion
}
