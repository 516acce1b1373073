/*
 * Sets up the desktop application. A static service container registers the services, view models
 * and value converters. Startup copies the converters and theme colors into the application
 * resources so XAML can find them by key. OnFrameworkInitializationCompleted runs the startup
 * steps in a fixed order: audio, storage defaults, settings, resources, and then the main window
 * with its view model. Shutdown happens only when Shutdown is called explicitly, and it releases
 * audio and the sleep inhibitor. A URI activation is passed to the navigation manager, and any
 * activation brings the main window back into view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using AlbeMex.Config;
using AlbeMex.Models;
using AlbeMex.Services;
using AlbeMex.Utils;
using AlbeMex.ViewModels;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.Converters;
using AlbeMex.Converters.Overlays;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using AlbeMex.Converters.Pages.Lobby;
using AlbeMex.Domain;
using AlbeMex.Services.ApiService;
using AlbeMex.Utils.FileLoaders;
using AlbeMex.Converters.Pages;
using AlbeMex.Converters.Pages.ReviewMeeting;

namespace AlbeMex;

public partial class App : Application
{
    /// <summary>
    /// Holds defaults only until AppSettings.Create() replaces it during startup; InjectResources
    /// reads ThemeColor only after that replacement.
    /// </summary>
    public static AppSettings AppSettings { get; set; } = new();

    
    /// <summary>
    /// Built once, when the static members are first used. The ServiceCollection getter makes a
    /// fresh collection on every read, so this is its only reader.
    /// </summary>
    public static ServiceProvider ServiceProvider { get; } = ServiceCollection.BuildServiceProvider();
    public static AsrSession? CurrentAsrSession { get; set; }

    public static LoggerService Logger { get; } = new();
    /// <summary>
    /// Created only under the desktop lifetime and disposed when shutdown is requested; it stays
    /// null otherwise.
    /// </summary>
    public static SleepInhibitor? SleepInhibitor = null;

    private static IServiceCollection ServiceCollection
    {
        get
        {
            var services = new ServiceCollection();
            services.AddSingleton<IFilesService, FilesService>();
            services.AddSingleton<IUploadFileService, UploadFileService>();
            services.AddSingleton<IAudioFileReader, AudioFileLoader>();
            services.AddSingleton<IValvaTorpiService, ValvaTorpiService>();
            services.AddSingleton<IDownloadFileService, DownloadFileService>();
            services.AddSingleton<IProcessHelper, ProcessHelper>();
            services.AddSingleton<IVersionChecker, VersionChecker>();
            services.AddSingleton<ILocalStorageService, LocalStorageService>();
            services.AddSingleton<IAuthService, AuthService>();

            services.AddSingleton<GlobalStateModel>();
            services.AddSingleton<AppConfigModel>();

            services.AddSingleton<INavigationManager, NavigationManager>();
            services.AddSingleton<LoadingViewManager>();
            services.AddSingleton<OverlayModel>();

            services.AddSingleton<MeetingPostProcessor>();

            services.AddTransient<HttpClient>();
            services.AddTransient<ExceptionHandler>();

            services.AddTransient<Domain.Audio.Player.IAudioPlayer, Domain.Audio.Player.FFMpegPlayer>();

            services.AddTransient<ApplicationViewModel>();
            services.AddTransient<MainWindowViewModel>();

            // All converters share the IValueConverter registration, so GetServices returns every
            // one of them, and InjectResources stores each under its class name.
            services.AddSingleton<IValueConverter, DateToYmdConverter>();
            services.AddSingleton<IValueConverter, DurationToHhmmssConverter>();
            services.AddSingleton<IValueConverter, FileNameWithExtensionConverter>();
            services.AddSingleton<IValueConverter, FirstCharConverter>();
            services.AddSingleton<IValueConverter, LanguageFocusColorConverter>();
            services.AddSingleton<IValueConverter, SpeakerIdConverter>();
            services.AddSingleton<IValueConverter, SpeakerMarginConverter>();
            services.AddSingleton<IValueConverter, WorkspaceFontWeightConverter>();
            services.AddSingleton<IValueConverter, IsStatusEqualToPendingOrProcessingConverter>();
            services.AddSingleton<IValueConverter, IsStatusEqualConverter>();
            services.AddSingleton<IMultiValueConverter, SpeakerColorConverter>();

            return services;
        }
    }

    private static void InjectResources(ServiceProvider serviceProvider)
    {
        // Current.Resources must already exist, so this runs after XAML loading in Initialize.
        // Keys are class names: the DateToYmdConverter instance gets the resource key
        // "DateToYmdConverter". Converter type names and theme color keys therefore must not
        // collide.
        var resources = Current.Resources;
        foreach (var converter in serviceProvider.GetServices<IValueConverter>())
        {
            resources.Add(converter.GetType().Name, converter);
        }

        foreach (var converter in serviceProvider.GetServices<IMultiValueConverter>())
        {
            resources.Add(converter.GetType().Name, converter);
        }

        foreach (var color in AppSettings.ThemeColor.ToDictionary()) resources.Add(color.Key, color.Value);
    }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        
    }

    public override void OnFrameworkInitializationCompleted()
    {
        PortAudioSharp.PortAudio.Initialize();

        // Storage defaults are written before settings are created and before any window or view
        // model is resolved.
        ServiceProvider.GetRequiredService<ILocalStorageService>().SetDefaultValue();

        AppSettings = AppSettings.Create();
        InjectResources(ServiceProvider);

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            SleepInhibitor = new SleepInhibitor(true);
            // Closing or hiding windows never ends the process on its own. Shutdown comes from the
            // main window's Closed handler or the macOS hotkey, and ShutdownRequested then
            // terminates PortAudio and disposes the sleep inhibitor.
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            desktop.ShutdownRequested += (s, e) =>
            {
                PortAudioSharp.PortAudio.Terminate();
                SleepInhibitor?.Dispose();
            };
            desktop.MainWindow = new Views.MainWindow
            {
                DataContext = ServiceProvider.GetRequiredService<MainWindowViewModel>()
            };
            // Closing to the tray only hides the window: a real close (quit, update) ends the program.
            desktop.MainWindow.Closed += (_, _) => desktop.Shutdown();

            // When --hidden is passed, the process starts with the main window hidden.
            if (Environment.GetCommandLineArgs().Contains("--hidden")) MainWindowHelper.HideMainWindowInUIThread();

            // TrayIconClicked casts this DataContext to ApplicationViewModel, so it has to be set
            // before the tray is used.
            if (Application.Current != null)
                Application.Current.DataContext = ServiceProvider.GetRequiredService<ApplicationViewModel>();

            if (desktop.MainWindow is not null) WireCommandHotkey(desktop.MainWindow);
        }

        if (Application.Current?.TryGetFeature(typeof(IActivatableLifetime)) is IActivatableLifetime lifetime)
        {
            // Every activation brings the window forward. Only OpenUri activations also pass on
            // the URI, and a failure there is swallowed so the window is still shown.
            lifetime.Activated += async (_, e) =>
            {
                if (e is ProtocolActivatedEventArgs pa && pa.Kind == ActivationKind.OpenUri)
                {
                    try
                    {
                        await ServiceProvider
                            .GetRequiredService<INavigationManager>()
                            .ProcessReceivedUrlAsync(pa.Uri);
                    }
                    catch { /* 忽略：无效链接或切换失败不阻塞 */ }
                }

                if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime cl)
                {
                    if (cl.MainWindow?.IsVisible == false) cl.MainWindow.Show();
                    if (cl.MainWindow?.WindowState == WindowState.Minimized)
                        cl.MainWindow.WindowState = WindowState.Normal;
                }
            };
        }
        
        base.OnFrameworkInitializationCompleted();
    }
    
    /// <summary>
    /// 顶层（窗口内）的 Cmd+Q / Cmd+W 兜底：避免当前焦点停在别的控件导致菜单加速键未命中。
    /// Windows/Linux 保持现状。
    /// </summary>
    private void WireCommandHotkey(Window w)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return;
        w.KeyDown += (s, e) =>
        {
            // Meta is tested as a flag, so Cmd+Shift+Q also matches. Both Q and W end the whole
            // application rather than closing a single window.
            if ((e.KeyModifiers & KeyModifiers.Meta) != KeyModifiers.Meta) return;
            if (e.Key == Avalonia.Input.Key.Q || e.Key == Avalonia.Input.Key.W)
            {
                // Marking the event handled stops the keystroke from routing any further before
                // shutdown starts.
                e.Handled = true;
                (Avalonia.Application.Current!.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)!
                    .Shutdown();
            }
        };
    }

    /// <summary>
    /// Sends a tray click to the application view model's OpenCommand. The cast throws if
    /// DataContext is not an ApplicationViewModel.
    /// </summary>
    private void TrayIconClicked(object sender, EventArgs e)
    {
        ((ApplicationViewModel)DataContext!).OpenCommand.Execute(null);
    }
}
