/*
 * Passes startup arguments from a second launch of the app to the running one over a local named
 * pipe. The sender connects, blocking until a listener exists, and writes one line: its first
 * argument or a fixed open-window command. The listener runs on a background task, handles one
 * connection and one line, then calls itself to listen for the next sender. The command brings the
 * main window forward, an absolute URI goes to the navigation manager before the window is shown,
 * and other text is only logged.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using AlbeMex.Services;
using Microsoft.Extensions.DependencyInjection;
using Sentry;

namespace AlbeMex.Utils;

public class IpcService
{
    private const string OpenMainWindow = "open main window";
    private const string PipeName = "GalvoRioPipe";

    public static void SendDataViaPipe(string[] args)
    {
        using var pipeClient = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
        pipeClient.Connect();
        using var sw = new StreamWriter(pipeClient, Encoding.UTF8);
        if (args.Length > 0)
        {
            sw.AutoFlush = true;
            sw.WriteLine(args[0]);
        }
        else
        {
            sw.WriteLine(OpenMainWindow);
        }
    }

    public static void ReadDataViaPipeListener()
    {
        Task.Run(async () =>
        {
            using (var pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.InOut))
            {
                Console.WriteLine("Waiting for connection...");
                pipeServer.WaitForConnection();

                using var sr = new StreamReader(pipeServer, Encoding.UTF8);
                var message = sr.ReadLine();

                if (message != null)
                {
                    if (message == OpenMainWindow)
                    {
                        MainWindowHelper.OpenMainWindowInUIThread();
                    }
                    else if (Uri.TryCreate(message, UriKind.Absolute, out Uri? uri))
                    {
                        try
                        {
                            await App.ServiceProvider.GetRequiredService<INavigationManager>()
                                .ProcessReceivedUrlAsync(uri);
                        }
                        catch (Exception e)
                        {
                            SentrySdk.CaptureException(e);
                        }

                        MainWindowHelper.OpenMainWindowInUIThread();
                    }
                    else
                    {
                        SentrySdk.CaptureMessage("unknown message from pipe: " + message, SentryLevel.Info);
                    }
                }
            }

            // Each server stream serves one client, so a fresh listener is started after the
            // previous one is disposed.
            ReadDataViaPipeListener();
        });
    }
}
