/*
 * Loads the app's settings from JSON files beside the executable into one object. Create layers an
 * optional appsettings.Production.json over the required appsettings.json, binds the result onto a
 * new AppSettings by property name, and then forces Mode to Auto on macOS. The link properties
 * build https URIs from the domain strings each time they are read. The nested classes hold the
 * ICE server values and the theme brushes, and ToDictionary exposes the brushes keyed by name.
 */
using Avalonia.Media.Immutable;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace AlbeMex.Config;

public class AppSettings
{
    public string AccountsApiDomain { get; set; } = string.Empty;
    public string InkApiDomain { get; set; } = string.Empty;
    public string AccountsDomain { get; set; } = string.Empty;
    public string InkDomain { get; set; } = string.Empty;
    public string FenralorDomain { get; set; } = string.Empty;
    public string ShortUrlDomain { get; set; } = string.Empty;
    /// <summary>
    /// Stays 0 when the configuration has no BundleId key.
    /// </summary>
    public int BundleId { get; set; }
    /// <summary>
    /// Ixveto is kept only when the configuration sets no Mode, and Create overrides it on macOS.
    /// </summary>
    public DeviceMode Mode { get; set; } = DeviceMode.Ixveto;
    /// <summary>
    /// This and the Uri properties below stay null when their key or section is missing.
    /// </summary>
    public RtcIceServerConfig RtcIceServer { get; set; }
    public ThemeColorConfig ThemeColor { get; set; }
    public Uri IxvetoDownloadLink { get; set; }
    public Uri NormalDownloadLink { get; set; }
    public Uri MacOsDownloadLink { get; set; }
    public Uri ContactUsLink { get; set; }
    public Uri BannerLink { get; set; }

    public Uri PricingLink => new UriBuilder("https", InkDomain, -1, "pricing").Uri;
    public Uri SettingsLink => new UriBuilder("https", InkDomain, -1, "settings").Uri;
    public Uri LoginLink => new UriBuilder("https", AccountsDomain, -1, "login")
    {
        Query = "from=albemex",
    }.Uri;
    /// <summary>
    /// The leading slash is kept as given, and it yields the same single-slash path form as the
    /// paths above that have none.
    /// </summary>
    public Uri CreateWorkspaceLink => new UriBuilder("https", InkDomain, -1, "/workspace/create").Uri;

    public static AppSettings Create()
    {
        // The base path is the executable's folder, not the working directory. The first file is
        // required, so a missing appsettings.json makes Build throw. Keys in the Production file
        // override the same keys in the base file.
        var config = new ConfigurationBuilder()
            .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
            .AddJsonFile(Path.Combine("Config", "appsettings.json"), optional: false, reloadOnChange: true)
            .AddJsonFile(Path.Combine("Config", $"appsettings.Production.json"), optional: true, reloadOnChange: true)
            .Build();

        var appSettings = new AppSettings();
        // Bind copies the values once, so a later reload from reloadOnChange does not update this
        // object.
        config.Bind(appSettings);

        // This check runs after Bind, so it wins over any Mode set in the files.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            appSettings.Mode = DeviceMode.Auto;
        }

        return appSettings;
    }

    /// <summary>
    /// Each string defaults to empty, not null, when its key is absent.
    /// </summary>
    public class RtcIceServerConfig
    {
        public string Urls { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Credential { get; set; } = string.Empty;
    }

    /// <summary>
    /// A brush is null when its key is absent from the ThemeColor section.
    /// </summary>
    public class ThemeColorConfig
    {
        public ImmutableSolidColorBrush PrimaryMain { get; set; }
        public ImmutableSolidColorBrush PrimaryOne { get; set; }
        public ImmutableSolidColorBrush PrimaryTwo { get; set; }
        public ImmutableSolidColorBrush PrimaryThree { get; set; }
        public ImmutableSolidColorBrush PrimaryFour { get; set; }
        public ImmutableSolidColorBrush PrimaryFive { get; set; }
        public ImmutableSolidColorBrush PrimarySix { get; set; }
        public ImmutableSolidColorBrush PrimarySeven { get; set; }
        public ImmutableSolidColorBrush PrimaryEight { get; set; }
        public ImmutableSolidColorBrush PrimaryNine { get; set; }
        public ImmutableSolidColorBrush PrimaryTen { get; set; }
        public ImmutableSolidColorBrush SecondaryMain { get; set; }
        public ImmutableSolidColorBrush SecondaryOne { get; set; }
        public ImmutableSolidColorBrush SecondaryTwo { get; set; }
        public ImmutableSolidColorBrush SecondaryThree { get; set; }
        public ImmutableSolidColorBrush SuccessMain { get; set; }
        public ImmutableSolidColorBrush ErrorMain { get; set; }
        public ImmutableSolidColorBrush ErrorOne { get; set; }
        public ImmutableSolidColorBrush ErrorTwo { get; set; }
        public ImmutableSolidColorBrush ErrorThree { get; set; }
        public ImmutableSolidColorBrush DisabledMain { get; set; }
        public ImmutableSolidColorBrush DisabledOne { get; set; }
        public ImmutableSolidColorBrush DisabledTwo { get; set; }
        public ImmutableSolidColorBrush DisabledThree { get; set; }
        public ImmutableSolidColorBrush DisabledFour { get; set; }
        public ImmutableSolidColorBrush DisabledFive { get; set; }
        public ImmutableSolidColorBrush DisabledSix { get; set; }
        public ImmutableSolidColorBrush GrayDarkOne { get; set; }
        public ImmutableSolidColorBrush GrayDarkTwo { get; set; }
        public ImmutableSolidColorBrush GrayDarkThree { get; set; }
        public ImmutableSolidColorBrush GrayDarkFour { get; set; }
        public ImmutableSolidColorBrush GrayDarkFive { get; set; }
        public ImmutableSolidColorBrush GrayDarkSix { get; set; }
        public ImmutableSolidColorBrush GrayDarkSeven { get; set; }
        public ImmutableSolidColorBrush GrayDarkEight { get; set; }
        public ImmutableSolidColorBrush GrayDarkNine { get; set; }
        public ImmutableSolidColorBrush GrayDarkTen { get; set; }
        public ImmutableSolidColorBrush GrayLightOne { get; set; }
        public ImmutableSolidColorBrush GrayLightTwo { get; set; }
        public ImmutableSolidColorBrush GrayLightThree { get; set; }
        public ImmutableSolidColorBrush Black { get; set; }
        public ImmutableSolidColorBrush BlackOpacity80 { get; set; }
        public ImmutableSolidColorBrush BlackOpacity20 { get; set; }
        public ImmutableSolidColorBrush White { get; set; }
        public ImmutableSolidColorBrush BackgroundMain { get; set; }
        public ImmutableSolidColorBrush BackgroundOne { get; set; }
        public ImmutableSolidColorBrush BackgroundTwo { get; set; }
        public ImmutableSolidColorBrush BackgroundThree { get; set; }
        public ImmutableSolidColorBrush BackgroundEnterpriseDark { get; set; }
        public ImmutableSolidColorBrush BackgroundEnterpriseDefault { get; set; }
        public ImmutableSolidColorBrush BackgroundSuccess { get; set; }
        public ImmutableSolidColorBrush DarkBlue { get; set; }

        /// <summary>
        /// Reflection reads every public property of the runtime type and uses each property name
        /// as the key, with null for an unset brush. Every public property must be a brush or the
        /// cast throws, and GetProperties does not promise any order.
        /// </summary>
        public Dictionary<string, ImmutableSolidColorBrush> ToDictionary() => GetType().GetProperties().ToDictionary(propInfo => propInfo.Name, propInfo => (ImmutableSolidColorBrush)propInfo.GetValue(this, null));
    }
}
