using System.ComponentModel;

namespace AlbeMex.Domain.Audio.Device;

public delegate void AudioInputDeviceChangeDelegate(string nextDeviceName, string prevDeviceName);
public delegate void AudioOutputDeviceChangeDelegate(string nextDeviceName, string prevDeviceName);

/// <summary>
/// Ixveto CSP-102(X-Ear 1)兩種 streaming 模式的本端列舉。
/// </summary>
internal enum IxvetoOutputDeviceType
{
    [Description("Stereo")]
    Stereo = 0,

    [Description("Hands-Free")]
    HandsFree = 1,
}
