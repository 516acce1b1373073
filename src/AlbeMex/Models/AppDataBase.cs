/*
 * Base class for app-data models. Its protected constructor finds the per-user application data
 * directory for the current OS, appends a GalvoRio subfolder, creates that folder if it is
 * missing, and exposes the path as BaseFolderPath.
 */
using System;
using System.IO;
using System.Text.Json;
using AlbeMex.Utils;

namespace AlbeMex.Models;

public class AppDataBase
{
    public string BaseFolderPath { get; set; }

    protected AppDataBase()
    {
        BaseFolderPath = Path.Combine(GetAppDataFolderPath(), "GalvoRio");
        CreateFolderIfNotExists(BaseFolderPath);
    }

    /// <summary>
    /// Windows and Linux use the ApplicationData special folder, and macOS uses
    /// ~/Library/Application Support. Any other OS throws NotSupportedException, which stops the
    /// construction of every derived model.
    /// </summary>
    private static string GetAppDataFolderPath()
    {
        string basePath;
        if (OperatingSystem.IsWindows() || OperatingSystem.IsLinux())
        {
            // On Linux the folder (~/.config) may not exist yet: it is made with BaseFolderPath.
            basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
                Environment.SpecialFolderOption.DoNotVerify);
        }
        else if (OperatingSystem.IsMacOS())
        {
            basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library",
                "Application Support");
        }
        else
        {
            throw new NotSupportedException("Not support for your operating system.");
        }

        return basePath;
    }

    /// <summary>
    /// Directory.CreateDirectory also creates missing parent folders, so a nested path can be
    /// passed.
    /// </summary>
    protected static void CreateFolderIfNotExists(string folderPath)
    {
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
    }
}
