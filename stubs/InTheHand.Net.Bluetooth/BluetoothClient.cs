// Stand-in for 32feet.NET (InTheHand.Net.Bluetooth; no Bluetooth radio here): discovery finds no devices and
// the client never connects, so the program's hardware-button listener finds nothing to read.
using System;
using System.Collections.Generic;

namespace InTheHand.Net
{
    public class BluetoothAddress(ulong address)
    {
        public override string ToString() => address.ToString("X12");
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new("00001101-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo(string deviceName, BluetoothAddress deviceAddress, bool connected)
    {
        public string DeviceName { get; } = deviceName;
        public BluetoothAddress DeviceAddress { get; } = deviceAddress;
        public bool Connected { get; } = connected;
    }

    public class BluetoothClient : IDisposable
    {
        public bool Connected => false;

        public IReadOnlyCollection<BluetoothDeviceInfo> DiscoverDevices() => [];

        public void Connect(BluetoothAddress address, Guid service) =>
            throw new PlatformNotSupportedException($"No Bluetooth radio: cannot connect to {address}.");

        public System.IO.Stream GetStream() => throw new InvalidOperationException("The client is not connected.");

        public void Dispose() { }
    }
}
