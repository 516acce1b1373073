using Avalonia;
using Avalonia.ReactiveUI;
using AlbeMex.Services;
using AlbeMex.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using Sentry;
using System.Runtime.InteropServices;
using AlbeMex.Models;
using Microsoft.Extensions.DependencyInjection;
using SIPSorcery;
using Microsoft.Extensions.Logging;

namespace AlbeMex;

internal static class Program
{
    // Don't use Process.GetProcessByName because application could be renamed
    // in which case that code cannot determine if app is already running.
    static readonly Mutex s_mutex = new Mutex(false, "AlbeMex");

    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        // Set first so that SIPSorcery logging goes to the console at Warning and above from the
        // start.
        LogFactory.Set(LoggerFactory.Create(builder => builder.AddConsole().SetMinimumLevel(LogLevel.Warning)));
        // Initialized before the mutex check, so failures in a second instance are reported too.
        InitSentry();
        var ownsMutex = false;
        try
        {
            // A second instance forwards its arguments through the pipe to the running one and
            // exits without starting the UI.
            if (!TryAcquireMutex())
            {
                Console.WriteLine("Another instance is already running!");
                IpcService.SendDataViaPipe(args);
                return;
            }
            else
            {
                // Only an owned mutex may be released; ReleaseMutex on one this thread does not
                // hold throws ApplicationException.
                ownsMutex = true;
                Console.WriteLine("Application Started!");
                IpcService.ReadDataViaPipeListener();
                IxvetoEventListener.StartListenEvent();

                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    SystemAudioHelpers.Create();
                }

                BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
            }

        }
        catch (Exception e)
        {
            App.Logger.PrintExceptionDetails(e);
            // Exceptions raised after a manual close are logged but not sent to Sentry.
            if (!App.ServiceProvider.GetRequiredService<GlobalStateModel>().IsManuallyClosed)
                SentrySdk.CaptureException(e);
        }
        finally
        {
            if (ownsMutex) s_mutex.ReleaseMutex();
        }
    }

    private static bool TryAcquireMutex()
    {
        try
        {
            // A zero timeout returns false at once when another process holds the mutex.
            return s_mutex.WaitOne(TimeSpan.Zero, true);
        }
        catch (AbandonedMutexException)
        {
            // The previous owner exited without releasing; this thread now owns the mutex.
            return true;
        }
    }

    private static void InitSentry()
    {
        SentrySdk.Init(options =>
        {
            options.Dsn = "https://YOUR_SENTRY_PUBLIC_KEY@sentry.example/0";
            options.TracesSampleRate = 1.0;
            options.IsGlobalModeEnabled = true;
            options.DiagnosticLevel = SentryLevel.Warning;
            // The release tag comes from AppConfigModel, so the service provider must be usable
            // this early.
            options.Release = App.ServiceProvider.GetRequiredService<AppConfigModel>().AppVersion;
        });

        AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
        {
            SentrySdk.CaptureException((Exception)e.ExceptionObject);
        };

        TaskScheduler.UnobservedTaskException += (sender, e) =>
        {
            SentrySdk.CaptureException(e.Exception);
            // Marking the exception observed after reporting stops it from escalating further.
            e.SetObserved();
        };
    }


    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace()
            .UseReactiveUI();
}
