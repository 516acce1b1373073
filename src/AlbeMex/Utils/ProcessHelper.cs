/*
 * Starts external processes, either opening a URI with the system's shell handler or running a
 * file directly. A failed link is reported and shown in the error view with a retry that tries the
 * same URI again, while a failed file launch is only reported.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using AlbeMex.Models;
using AlbeMex.ViewModels.Overlays;
using Microsoft.Extensions.DependencyInjection;
using Sentry;

namespace AlbeMex.Utils;

internal class ProcessHelper: IProcessHelper
{
    public void OpenLink(Uri uri)
    {
        var url = uri.AbsoluteUri;
        try
        {
            // UseShellExecute lets the operating system open the URL with its default handler
            // instead of treating it as an executable.
            Process.Start(new ProcessStartInfo(url)
            {
                UseShellExecute = true
            });
        }
        catch (Exception e)
        {
            var info = $"absolute uri: {url}";
            var exception = new Exception(info, e);
            SentrySdk.CaptureException(exception);
            App.Logger.PrintExceptionDetails(exception);
            
            var overlay = App.ServiceProvider.GetRequiredService<OverlayModel>();
            overlay.ErrorViewManager.OnRetry += async () =>
            {
                await Task.Delay(1);
                OpenLink(uri);
            };
            overlay.ErrorViewManager.Show(new AppException(e.Message + ". " + info, ErrorCode.Unknown, e));
        }
    }

    public void ExecuteFile(string fileName)
    {
        try
        {
            // Off Windows a downloaded file runs only once it is marked executable.
            if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(fileName, File.GetUnixFileMode(fileName) | UnixFileMode.UserExecute);
            // With default ProcessStartInfo settings the file is started as a program, not opened
            // through the shell.
            Process.Start(new ProcessStartInfo(fileName));
        }
        catch (Exception e)
        {
            var exception = new Exception("file name: " + fileName, e);
            SentrySdk.CaptureException(exception);
            App.Logger.PrintExceptionDetails(exception);
        }
    }
}
