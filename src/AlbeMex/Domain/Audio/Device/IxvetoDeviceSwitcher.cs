/*
 * Makes an Ixveto audio device the system default by running PowerShell's Get-AudioDevice and
 * Set-AudioDevice commands. GetAudioDevices runs "Get-AudioDevice -List" and parses the text into
 * AudioDeviceModel entries. The Try methods search that list for a matching playback or recording
 * device, trying CSP102 devices before XearOne ones. A match goes to NonBlockedSetDeviceAsDefault,
 * which skips a device already listed as default and otherwise runs Set-AudioDevice on a
 * background task, so callers return before the change takes effect. Two locks let only one
 * listing and only one set command run at a time.
 */
using AlbeMex.Models;
using AlbeMex.Utils;
using Sentry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace AlbeMex.Domain.Audio.Device;

public static class IxvetoDeviceSwitcher
{
    public static void TrySetFirstIxvetoDeviceAsDefaultInputDevice()
    {
        TrySetFirstIxvetoDeviceAsDefaultDevice(false);
    }

    internal static void TrySetFirstIxvetoDeviceAsDefaultOutputDevice()
    {
        TrySetFirstIxvetoDeviceAsDefaultDevice(true);
    }

    /// <summary>
    /// Set a certain kind of ixveto device(Speaker/Mic) as the first device of the device list.
    /// The Core Audio Setting Utility only allow set VERY ATATCHED device, which means we cannot set disconnected Device.
    /// </summary>
    /// <param name="isOutputDevice">Whose default device you wish to change: True = Speaker, False = Mic</param>
    private static void TrySetFirstIxvetoDeviceAsDefaultDevice(bool isOutputDevice)
    {
        // IXVETO_CSP_102 has higher priority
        var ixvetoCsp102Device = GetAudioDevices().Find(x => AudioDevice.CheckIsIxvetoCsp102(x.Name)
            && x.IsOutputDevice == isOutputDevice);
        // The XearOne search runs only when no CSP102 device of the wanted kind was found; it
        // starts a second PowerShell listing.
        if (ixvetoCsp102Device != null)
        {
            NonBlockedSetDeviceAsDefault(ixvetoCsp102Device);
            return;
        }

        var ixvetoXearOneDevice = GetAudioDevices().Find(x => AudioDevice.CheckIsIxvetoXearOne(x.Name)
            && x.IsOutputDevice == isOutputDevice);
        if (ixvetoXearOneDevice != null)
        {
            NonBlockedSetDeviceAsDefault(ixvetoXearOneDevice);
            return;
        }
    }

    /// <summary>
    /// Returns true when a CSP102 playback device whose name contains the type's description is
    /// listed. True means the switch was queued or the device was already default, not that the
    /// switch has finished.
    /// </summary>
    internal static bool TrySetTargetDeviceAsDefaultOutputDevice(IxvetoOutputDeviceType ixvetoOutputDeviceType)
    {
        var targetDevice = GetAudioDevices().Find(x => AudioDevice.CheckIsIxvetoCsp102(x.Name)
            && x.IsOutputDevice && x.Name.Contains(ixvetoOutputDeviceType.GetDescription(), StringComparison.CurrentCulture));
        if (targetDevice != null)
        {
            NonBlockedSetDeviceAsDefault(targetDevice);
            return true;
        }
        return false;
    }

    private static List<AudioDeviceModel> GetAudioDevices()
    {
        // Only one listing process runs at a time; concurrent callers wait and then each start
        // their own process.
        lock (s_lockMainRun)
        {
            string command = $"Get-AudioDevice -List";
            var psi = new ProcessStartInfo()
            {
                FileName = "powershell.exe",
                Arguments = $"-Command \"{command}\"",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            var process = new Process() { StartInfo = psi };
            try
            {
                process.Start();
                // All output is read before WaitForExit, so a full redirected pipe cannot keep the
                // process from exiting.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                App.Logger.Debug("Get device list output: " + output);
                return ParseAudioDevices(output);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                App.Logger.PrintExceptionDetails(ex);
                // Any failure gives an empty list, so the Try methods find nothing and change
                // nothing.
                return [];
            }
        }
    }

    /// <summary>
    /// Turns blank-line separated "Key : Value" blocks into devices. For example, the lines "Index
    /// : 3", "Name : Speakers", "Type : Playback" and "Default : True" give Index 3, output,
    /// already default. Unknown keys are ignored, and a non-numeric Index becomes -1. A block with
    /// no known keys still adds a device with default values.
    /// </summary>
    static List<AudioDeviceModel> ParseAudioDevices(string input)
    {
        var devices = new List<AudioDeviceModel>();

        // 先根据空行分割成多个设备块
        var deviceBlocks = input.Trim().Split(["\n\n", "\r\n\r\n"], StringSplitOptions.RemoveEmptyEntries);

        foreach (var block in deviceBlocks)
        {
            var device = new AudioDeviceModel();
            // Splitting on both '\n' and '\r' and dropping empty entries handles CRLF line endings
            // as well as LF.
            var lines = block.Split(['\n', '\r'], StringSplitOptions.RemoveEmptyEntries);

            foreach (var line in lines)
            {
                var colonIndex = line.IndexOf(':');
                // Skips lines with no colon or with a colon at the start. Only the first colon
                // splits a line, so a name containing ':' keeps its full text.
                if (colonIndex <= 0) continue;

                var key = line.Substring(0, colonIndex).Trim();
                var value = line.Substring(colonIndex + 1).Trim();

                switch (key)
                {
                    case "Index":
                        device.Index = int.TryParse(value, out int idx) ? idx : -1;
                        break;
                    case "Name":
                        device.Name = value;
                        break;
                    case "Type":
                        // Any Type other than "Playback" counts as an input device.
                        device.IsOutputDevice = value == "Playback";
                        break;
                    case "Default":
                        device.IsDefaultDevice = value.Equals("True", StringComparison.OrdinalIgnoreCase);
                        break;
                }
            }

            devices.Add(device);
        }

        return devices;
    }

    private static void NonBlockedSetDeviceAsDefault(AudioDeviceModel device)
    {
        // IsDefaultDevice reflects the listing taken just before this call, so a device already
        // default is not set again.
        if (!device.IsDefaultDevice)
            _ = Task.Run(() =>
            {
                // Queued set commands run one after another, each taking a few seconds, in the
                // order they take the lock.
                lock (s_lockSetRun)
                {
                    // This will takes a few seconds to complete
                    SetDeviceAsDefault(device.Index);
                }
            });
    }

    private static void SetDeviceAsDefault(int deviceIndex)
    {
        // -DefaultOnly is passed with the device index from the parsed listing; an index of -1
        // from a failed parse is passed unchanged.
        string command = $"Set-AudioDevice -Index {deviceIndex} -DefaultOnly";

        var psi = new ProcessStartInfo()
        {
            FileName = "powershell.exe",
            Arguments = $"-Command \"{command}\"",
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        var process = new Process() { StartInfo = psi };
        try
        {
            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            App.Logger.Debug("SetDeviceAsDefault Output: " + output);
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
            App.Logger.PrintExceptionDetails(ex);
        }
    }

    private static readonly object s_lockMainRun = new object();
    private static readonly object s_lockSetRun = new object();
}
