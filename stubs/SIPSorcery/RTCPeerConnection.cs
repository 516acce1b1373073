// Stand-in for SIPSorcery's WebRTC peer connection (no WebRTC stack here): the members AlbeMex's AsrSession
// calls, carrying its Opus packets to the backend replacement over UDP on loopback. The offer's m=audio line
// carries this side's port and the answer's m=audio line the backend's; each audio packet is one datagram
// 0x01 + Opus bytes, Close() sends the datagram 0x02, and every datagram from the backend (UTF-8 JSON) is
// raised as a string message of the data channel.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.Net;

public enum RTCPeerConnectionState { closed, failed, disconnected, @new, connecting, connected }

public enum RTCIceGatheringState { @new, gathering, complete }

public enum RTCIceTransportPolicy { relay, all }

public enum RTCSdpType { answer, offer }

public enum SetDescriptionResultEnum { OK, Error }

public enum DataChannelPayloadProtocols { WebRTC_String = 51 }

public delegate void OnDataChannelMessageDelegate(RTCDataChannel dc, DataChannelPayloadProtocols protocol, byte[] data);

public class RTCIceServer
{
    public string? urls { get; set; }
    public string? username { get; set; }
    public string? credential { get; set; }
}

public class RTCConfiguration
{
    public List<RTCIceServer> iceServers { get; set; } = [];
    public RTCIceTransportPolicy iceTransportPolicy { get; set; }
    public int iceCandidatePoolSize { get; set; }
}

public class RTCSessionDescriptionInit
{
    public RTCSdpType type { get; set; }
    public string sdp { get; set; } = "";
}

public class MediaStreamTrack(List<AudioFormat> formats)
{
    internal List<AudioFormat> Formats { get; } = formats;
}

public class RTCDataChannel(string label)
{
    public string label { get; } = label;

    public event Action<string>? onerror;
    public event OnDataChannelMessageDelegate? onmessage;

    internal void Receive(byte[] data)
    {
        try
        {
            onmessage?.Invoke(this, DataChannelPayloadProtocols.WebRTC_String, data);
        }
        catch (Exception ex)
        {
            onerror?.Invoke(ex.Message);
        }
    }
}

/// <summary>The connection's one candidate: a UDP socket on loopback, gathered once it is bound.</summary>
public class RtpIceChannel
{
    internal readonly Socket Socket = new(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

    internal RtpIceChannel()
    {
        Socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        IceGatheringState = RTCIceGatheringState.complete;
    }

    internal int Port => ((IPEndPoint)Socket.LocalEndPoint!).Port;

    public RTCIceGatheringState IceGatheringState { get; }
}

public class RTCPeerConnection
{
    private const byte AudioDatagram = 0x01;
    private const byte CloseDatagram = 0x02;

    private readonly object _lock = new();
    private readonly RtpIceChannel _channel = new();
    private readonly List<MediaStreamTrack> _tracks = [];
    private RTCDataChannel? _dataChannel;
    private IPEndPoint? _remote;
    private RTCPeerConnectionState _state = RTCPeerConnectionState.@new;

    // Only the loopback candidate is used: the configured ICE servers are not contacted.
    public RTCPeerConnection(RTCConfiguration configuration) { }

    public event Action<RTCPeerConnectionState>? onconnectionstatechange;
    public event Action<RTCDataChannel>? ondatachannel;
    public event Action<List<AudioFormat>>? OnAudioFormatsNegotiated;

    public RtpIceChannel GetRtpChannel() => _channel;

    public void addTrack(MediaStreamTrack track) => _tracks.Add(track);

    public Task<RTCDataChannel> createDataChannel(string label) => Task.FromResult(_dataChannel = new RTCDataChannel(label));

    public RTCSessionDescriptionInit createOffer()
    {
        var formats = _tracks.SelectMany(track => track.Formats).ToList();
        var sdp = $"v=0\r\no=- {_channel.Port} 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\n" +
                  $"m=audio {_channel.Port} UDP/TLS/RTP/SAVPF {string.Join(' ', formats.Select(f => f.FormatID))}\r\n";
        foreach (var format in formats)
        {
            sdp += $"a=rtpmap:{format.FormatID} {format.Codec.ToString().ToLowerInvariant()}/{format.ClockRate}/{format.ChannelCount}\r\n";
            if (!string.IsNullOrEmpty(format.Parameters)) sdp += $"a=fmtp:{format.FormatID} {format.Parameters}\r\n";
        }
        return new RTCSessionDescriptionInit { type = RTCSdpType.offer, sdp = sdp + "a=sendrecv\r\n" };
    }

    /// <summary>
    /// The description is ignored, whereas SIPSorcery applies it as the connection's local session
    /// description.
    /// </summary>
    public Task setLocalDescription(RTCSessionDescriptionInit description) => Task.CompletedTask;

    /// <summary>Takes the backend's port from the answer's m=audio line and the formats both sides list.</summary>
    public SetDescriptionResultEnum setRemoteDescription(RTCSessionDescriptionInit description)
    {
        var media = (description.sdp ?? "").Split('\n').Select(line => line.Trim())
            .FirstOrDefault(line => line.StartsWith("m=audio "))?.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (description.type != RTCSdpType.answer || media == null || media.Length < 3 ||
            !int.TryParse(media[1], out var port) || port is <= 0 or > IPEndPoint.MaxPort)
            return SetDescriptionResultEnum.Error;

        _remote = new IPEndPoint(IPAddress.Loopback, port);
        var negotiated = _tracks.SelectMany(track => track.Formats)
            .Where(format => media.Skip(3).Contains(format.FormatID.ToString())).ToList();
        if (negotiated.Count > 0) OnAudioFormatsNegotiated?.Invoke(negotiated);
        return SetDescriptionResultEnum.OK;
    }

    public Task Start()
    {
        if (_remote == null)
        {
            SetState(RTCPeerConnectionState.failed);
            return Task.CompletedTask;
        }
        // No ICE or DTLS exchange takes place: the socket is connected straight to the answer's
        // port and the state jumps to connected, whereas SIPSorcery negotiates both before it
        // reports connected.
        _channel.Socket.Connect(_remote);
        // This raises ondatachannel for the channel this side created. SIPSorcery, like WebRTC,
        // raises it only for channels the remote peer opens.
        if (_dataChannel != null) ondatachannel?.Invoke(_dataChannel);
        if (SetState(RTCPeerConnectionState.connected)) _ = ReceiveAsync();
        return Task.CompletedTask;
    }

    public void SendAudio(uint durationRtpUnits, byte[] sample)
    {
        if (_state != RTCPeerConnectionState.connected) return;
        // The duration is ignored and no RTP header is built: the Opus bytes go out behind a
        // one-byte tag. SIPSorcery wraps them in an RTP packet whose timestamp advances by that
        // duration.
        var datagram = new byte[sample.Length + 1];
        datagram[0] = AudioDatagram;
        sample.CopyTo(datagram, 1);
        try
        {
            _channel.Socket.Send(datagram);
        }
        catch (SocketException)
        {
            SetState(RTCPeerConnectionState.failed);
        }
        catch (ObjectDisposedException)
        {
        }
    }

    public void Close(string reason)
    {
        lock (_lock)
        {
            if (_state == RTCPeerConnectionState.closed) return;
            try
            {
                if (_remote != null) _channel.Socket.SendTo([CloseDatagram], _remote);
            }
            catch (SocketException)
            {
            }
            _channel.Socket.Close();
            SetState(RTCPeerConnectionState.closed);
        }
    }

    private async Task ReceiveAsync()
    {
        var buffer = new byte[65536];
        while (_state == RTCPeerConnectionState.connected)
        {
            int length;
            try
            {
                length = await _channel.Socket.ReceiveAsync(buffer, SocketFlags.None);
            }
            catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
            {
                // Refused: the backend's port is gone. Closing this side also ends the receive.
                SetState(RTCPeerConnectionState.failed);
                return;
            }
            _dataChannel?.Receive(buffer[..length]);
        }
    }

    private bool SetState(RTCPeerConnectionState state)
    {
        lock (_lock)
        {
            if (_state == state || _state == RTCPeerConnectionState.closed ||
                (_state == RTCPeerConnectionState.failed && state != RTCPeerConnectionState.closed))
                return false;
            _state = state;
            onconnectionstatechange?.Invoke(state);
            return true;
        }
    }
}
