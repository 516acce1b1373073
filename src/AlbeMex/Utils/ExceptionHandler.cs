/*
 * Runs an async operation and turns its failures into user-facing handling. A refresh-token
 * failure is logged as a warning and ends the session through the navigation manager, with no
 * error view. Any other exception is wrapped with the caller's message, logged, and shown in the
 * overlay's error view with a retry.
 */
using System;
using System.Threading.Tasks;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Overlays;
using Microsoft.Extensions.DependencyInjection;
using Sentry;

namespace AlbeMex.Utils;

public class ExceptionHandler
{
    private readonly OverlayModel _overlay;

    public ExceptionHandler(OverlayModel overlay)
    {
        _overlay = overlay;
    }

    public async Task TryExecuteAsync(Func<Task> func, ErrorCode errorCode, string message = "")
    {
        try
        {
            await func.Invoke();
        }
        catch (RefreshTokenException e)
        {
            SentrySdk.CaptureMessage(e.Message, SentryLevel.Warning);

            var navigationManager = App.ServiceProvider.GetRequiredService<INavigationManager>();
            await navigationManager.ForceLogoutAsync();
        }
        catch (Exception e)
        {
            var galvoRioException = new Exception(message, e);
            SentrySdk.CaptureException(galvoRioException);
            App.Logger.PrintExceptionDetails(galvoRioException);

            // The retry handler calls this method again with the same delegate, error code and
            // message, so a retried failure goes through the same handling.
            _overlay.ErrorViewManager.OnRetry += async () =>
            {
                await Task.Delay(1);
                await TryExecuteAsync(func, errorCode, message);
            };

            var appException = new AppException(e.Message + ". " + message, errorCode, e);
            _overlay.ErrorViewManager.Show(appException);
        }
    }
}
