/*
 * Watches for a hardware trigger and brings the main window forward when it fires. Two timers
 * start together, ticking at once and then every five seconds: a Bluetooth poll on Windows only
 * and a HID poll on every platform. The Bluetooth path discovers a connected device by name,
 * connects over the serial-port service if needed, and reads one message per tick. The HID path
 * opens the matching device and stays inside that timer callback reading reports until an
 * exception ends it. Static flags keep later ticks from starting a second connect or reader.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using HidSharp;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Sentry;

namespace AlbeMex.Utils;

internal static class IxvetoEventListener
{
    private const int Period = 5000;
    private const int VendorID = 3468;
    private const int IxvetoCsp102ProductID = 586;
    private static BluetoothClient s_bluetoothClient = new BluetoothClient();
    private static Timer? s_bluetoothTimer;
    private static Timer? s_usbTimerOfIxvetoCsp102;
    private static bool s_isTryToConnect;
    /// <summary>
    /// Holds 0 or 1 and is swapped with Interlocked so only one Bluetooth tick runs at a time, even
    /// when a tick outlasts the period.
    /// </summary>
    private static int s_bluetoothBusy;
    private static bool s_hidDeviceOfIxvetoCsp102Reading;

    internal static void StartListenEvent()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            s_bluetoothTimer = new Timer(
                _ => TryConnectByBluetoothAndExecuteActionOnReadData(),
                null,
                0,
                Period
            );
        }

        s_usbTimerOfIxvetoCsp102 = new Timer(
            _ => TryExecuteActionOnReadDataFromHidDevice(VendorID, IxvetoCsp102ProductID,
                ref s_hidDeviceOfIxvetoCsp102Reading),
            null,
            0,
            Period
        );
    }

    private static void TryConnectByBluetoothAndExecuteActionOnReadData()
    {
        // A tick that finds the flag already set returns at once; the finally block clears it
        // however the tick ends.
        if (Interlocked.Exchange(ref s_bluetoothBusy, 1) == 1)
        {
            return;
        }

        try
        {
            BluetoothDeviceInfo? bluetoothDevice = s_bluetoothClient.DiscoverDevices()
                .FirstOrDefault(x => x.DeviceName.Contains("Ixveto CSP-102") && x.Connected);

            if (s_bluetoothClient.Connected) // device already connect: read data once and return
            {
                ExecuteActionOnReadData();
            }
            else if (bluetoothDevice != null && !s_isTryToConnect) // device found and no other thread is connecting
            {
                s_isTryToConnect = true;
                s_bluetoothClient.Connect(bluetoothDevice.DeviceAddress, BluetoothService.SerialPort);
                ExecuteActionOnReadData();
                s_isTryToConnect = false;
            }
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
            App.Logger.PrintExceptionDetails(e);
            // Clearing the flag here lets a later tick try to connect again after a failed connect
            // or read.
            s_isTryToConnect = false;
        }
        finally
        {
            Interlocked.Exchange(ref s_bluetoothBusy, 0);
        }
    }

    private static void ExecuteActionOnReadData()
    {
        var stream = s_bluetoothClient.GetStream();

        var buffer = new byte[1024];
        // A single read of up to 1024 bytes; the whole decoded text must equal the command string
        // to open the window.
        int byteCount = stream.Read(buffer, 0, buffer.Length);
        string data = Encoding.UTF8.GetString(buffer, 0, byteCount);

        if (data == "1029")
        {
            MainWindowHelper.OpenMainWindowInUIThread();
        }
        else if (data == string.Empty)
        {
            // A read of zero bytes gives an empty string; the client is replaced so a later tick
            // starts over from discovery and a new connection.
            s_bluetoothClient.Dispose();
            s_bluetoothClient = new BluetoothClient();
        }
        else
        {
            SentrySdk.CaptureMessage("Get unknown message from bluetooth: " + data, SentryLevel.Info);
        }
    }

    private static void TryExecuteActionOnReadDataFromHidDevice(int vendorId, int productId, ref bool hidDeviceReading)
    {
        // The first device with the given vendor and product IDs whose maximum input report length
        // is 16 is used; others with those IDs are skipped.
        HidDevice? hidDevice = DeviceList.Local
            .GetHidDevices(vendorId, productId)
            .FirstOrDefault(x => x.GetMaxInputReportLength() == 16);

        if (hidDevice != null && !hidDeviceReading)
        {
            try
            {
                // Set before opening, through the ref to the static flag, so later ticks skip this
                // device while this callback stays in the read loop.
                hidDeviceReading = true;
                using var stream = hidDevice.Open();
                // With an infinite timeout each Read waits for the next report, so the loop below
                // exits only through an exception.
                stream.ReadTimeout = Timeout.Infinite;
                var inputBuffer = new byte[hidDevice.GetMaxInputReportLength()];

                while (true)
                {
                    if (stream.Read(inputBuffer, 0, inputBuffer.Length) > 0)
                    {
                        /*
                        byteArray[2]: 修飾鍵
                        |  :value:  |         :mode:         |
                        |  1 << 0   |      KEY_LEFT_CTRL     |
                        |  1 << 1   |      KEY_LEFT_SHIFT    |
                        |  1 << 2   |      KEY_LEFT_ALT      |
                        |  1 << 3   |      KEY_LEFT_GUI      |
                        |  1 << 4   |      KEY_RIGHT_CTRL    |
                        |  1 << 5   |      KEY_RIGHT_SHIFT   |
                        |  1 << 6   |      KEY_RIGHT_ALT     |
                        |  1 << 7   |      KEY_RIGHT_GUI     |
                        */
                        if (inputBuffer[2] == 1 << 3)
                        {
                            // Byte 2 must equal that single bit exactly, so the key pressed
                            // together with any other modifier does not match.
                            MainWindowHelper.OpenMainWindowInUIThread();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                App.Logger.PrintExceptionDetails(e);
                // Clearing the flag lets a later tick reopen the device.
                hidDeviceReading = false;
            }
        }
    }

    internal static void StopListenEvent()
    {
        s_bluetoothTimer?.Dispose();
        s_usbTimerOfIxvetoCsp102?.Dispose();
    }
}
