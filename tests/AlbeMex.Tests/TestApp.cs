using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using AlbeMex;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Pages;
using AlbeMex.Tests;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(TestApp))]
// One App for all the tests, as the program has one (its service provider is static).
[assembly: Avalonia.Headless.AvaloniaTestIsolation(Avalonia.Headless.AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlbeMex.Tests;

/// <summary>
/// The program's own App, started headless: its App.axaml, its resources and its service provider.
/// </summary>
public static class TestApp
{
    /// <summary>
    /// A module initializer runs before any test touches the App, so the program reads this folder
    /// from its very first start. Each run gets a new, uniquely named folder, so no saved state
    /// carries over between runs.
    /// </summary>
    [ModuleInitializer]
    internal static void UseOwnAppData()
    {
        // The program keeps appdata.json under the user's config folder: each test run gets its own.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME",
            Directory.CreateTempSubdirectory("albemex-tests-").FullName);
    }

    // In a desktop lifetime, as Program starts it (the headless session sets up the builder without one), so that App
    // makes its main window; a test shows it when it needs it.
    public static AppBuilder BuildAvaloniaApp()
    {
        var builder = AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();
        // The builder has no public setter for its lifetime, so it is set through its private
        // field. If that field is renamed, GetField returns null and the App fails at start.
        typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(builder, new ClassicDesktopStyleApplicationLifetime());
        return builder;
    }

    /// <summary>
    /// Throws if T is not registered in the App's provider.
    /// </summary>
    public static T Get<T>() where T : notnull => App.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Signs the seeded account in as the Login page's quick login does, into the personal studio or a workspace,
    /// and waits for the Lobby.
    /// </summary>
    public static async Task SignInAsync(string workspaceAlias = "")
    {
        var navigation = Get<INavigationManager>();
        // A call of an earlier test's page may still be on its way with tokens a test revoked: its forced logout can
        // meet this sign-in, which then signs in again.
        for (var attempt = 1; ; attempt++)
        {
            var login = await Get<IValvaTorpiService>().UserLoginAsync(new UserLoginRequestModel
            {
                Account = "iamatest",
                Password = "iamatest"
            });
            await SettledAsync();
            // Written before Login so that the routing Login starts finds the workspace alias and
            // skips onboarding.
            Get<ILocalStorageService>().SetData(workspaceAlias: workspaceAlias, isSkipOnboarding: true);
            var before = navigation.CurrentPage;
            navigation.Login(login.AccessToken, login.RefreshToken);
            // The page must change from the one before. Otherwise a Lobby left by an earlier test
            // would end the wait at once. Login and Intro also end the wait, so a forced logout
            // does not run into the 20 s timeout.
            await WaitUntil(() => navigation.CurrentPage != before &&
                navigation.CurrentPage.Name is PageName.Lobby or PageName.Login or PageName.Intro);
            // At most three attempts. After the third, the assertion below reports the page that
            // was reached.
            if (navigation.CurrentPage.Name == PageName.Lobby || attempt == 3) break;
        }

        Assert.Equal(PageName.Lobby, navigation.CurrentPage.Name);
    }

    /// <summary>
    /// Waits for the routing in flight (e.g. the launch at the App's start) to end.
    /// </summary>
    public static Task SettledAsync() => WaitUntil(() => Get<GlobalStateModel>().IsVersionVerified
        && Get<INavigationManager>().CurrentPage.Name != PageName.Launch);

    /// <summary>
    /// Makes xdg-open hand links to a browser stand-in that writes them to the returned file.
    /// </summary>
    public static string CaptureOpenedLinks()
    {
        var links = Path.GetTempFileName();
        var browser = links + ".sh";
        File.WriteAllText(browser, $"#!/bin/sh\necho \"$1\" >> {links}\n");
        // Without the execute bit, xdg-open cannot run the script.
        File.SetUnixFileMode(browser, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // Only processes started from here on inherit this variable.
        Environment.SetEnvironmentVariable("BROWSER", browser);
        return links;
    }

    /// <summary>
    /// Lets the UI thread run until the condition holds.
    /// </summary>
    public static async Task WaitUntil(Func<bool> condition, int timeoutSeconds = 20)
    {
        var watch = Stopwatch.StartNew();
        // The condition is checked before any delay, so one that already holds returns at once.
        // The awaited delay lets queued UI work run between checks.
        while (!condition())
        {
            // With the default of 20, the wait gives up after about 20 s plus at most one 50 ms
            // step.
            if (watch.Elapsed.TotalSeconds > timeoutSeconds) throw new TimeoutException("condition not met");
            await Task.Delay(50);
        }
    }
}

/// <summary>
/// The backend replacement (stubs/Backend), started for the tests from its seed; tests change it through its test routes.
/// </summary>
public sealed class Backend : IDisposable
{
    /// <summary>
    /// Shared by every instance. Without a port, https goes to 443, where the backend replacement
    /// listens.
    /// </summary>
    private static readonly HttpClient s_client = new() { BaseAddress = new Uri("https://localhost") };
    private Process? _process;

    public Backend()
    {
        Start();
        // Starts the collection from the seed, whatever an earlier run left.
        Post("/test/reset");
    }

    public void Start()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "AlbeMex.sln"))) root = Path.GetDirectoryName(root)!;
        // If several configurations are built, the newest Backend.dll is used. First throws if
        // none was built.
        var dll = Directory.GetFiles(Path.Combine(root, "stubs", "Backend", "bin"), "Backend.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        _process = Process.Start(new ProcessStartInfo("dotnet", new[] { dll }) { RedirectStandardOutput = true })!;
        // Blocks until the ready line. If the process dies first, ReadLine returns null and the
        // loop ends, which the check below reports.
        while (_process.StandardOutput.ReadLine() is { } line && !line.StartsWith("Backend listening"))
        {
        }

        if (_process.HasExited) throw new InvalidOperationException("The backend replacement did not start: is port 443 taken?");
    }

    public void Stop()
    {
        // Kills the whole process tree and waits, so port 443 is free before a new Start.
        _process?.Kill(true);
        _process?.WaitForExit();
        _process = null;
    }

    public void Post(string route, string json = "{}")
    {
        using var content = new StringContent(json, Encoding.UTF8, "application/json");
        // Blocks on the call. Any non-success status throws.
        s_client.PostAsync(route, content).Result.EnsureSuccessStatusCode();
    }

    public void Dispose() => Stop();
}

/// <summary>
/// One Backend for every test class in the "App" collection. Together with the disabled
/// parallelization, these tests never overlap.
/// </summary>
[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<Backend>;
