using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace AlbeMex.Utils;

/// <summary>
/// Keeps the machine (and, when asked, the display) awake while it is enabled: SetThreadExecutionState on Windows,
/// caffeinate on macOS and systemd-inhibit on Linux. Where none is there, it logs and does nothing.
/// </summary>
public class SleepInhibitor : IDisposable
{
    private const uint EsContinuous = 0x80000000;
    private const uint EsSystemRequired = 0x00000001;
    private const uint EsDisplayRequired = 0x00000002;

    private readonly bool _keepDisplayOn;
    private readonly object _lock = new();
    private Process? _inhibitProcess;
    private bool _isEnabled;

    public SleepInhibitor(bool keepDisplayOn)
    {
        _keepDisplayOn = keepDisplayOn;
    }

    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint esFlags);

    public void Enable(string reason)
    {
        lock (_lock)
        {
            if (_isEnabled) return;
            // Set before the try, so a failed start still counts as enabled. Repeated calls stay
            // no-ops until Disable.
            _isEnabled = true;
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    // ES_CONTINUOUS keeps these requirements until the next call. Disable sends it
                    // alone to clear them.
                    SetThreadExecutionState(EsContinuous | EsSystemRequired | (_keepDisplayOn ? EsDisplayRequired : 0));
                    return;
                }

                var pid = Environment.ProcessId.ToString();
                // caffeinate -w and tail --pid both end when this process exits, so the inhibition
                // lapses even if Disable never runs. -d and idle also cover the display.
                _inhibitProcess = OperatingSystem.IsMacOS()
                    ? Process.Start("caffeinate", new[] { _keepDisplayOn ? "-di" : "-i", "-w", pid })
                    : Process.Start("systemd-inhibit", new[]
                    {
                        "--what=" + (_keepDisplayOn ? "sleep:idle" : "sleep"), "--who=AlbeMex", "--why=" + reason,
                        "tail", "--pid=" + pid, "-f", "/dev/null"
                    });
            }
            catch (Exception e)
            {
                App.Logger.Info("SleepInhibitor is not available: " + e.Message);
            }
        }
    }

    public void Disable()
    {
        lock (_lock)
        {
            if (!_isEnabled) return;
            _isEnabled = false;
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    SetThreadExecutionState(EsContinuous);
                }

                // Kill(true) ends the whole process tree, including the tail child of
                // systemd-inhibit.
                _inhibitProcess?.Kill(true);
            }
            catch (Exception e)
            {
                App.Logger.PrintExceptionDetails(e);
            }

            _inhibitProcess = null;
        }
    }

    public void Dispose()
    {
        Disable();
    }
}
