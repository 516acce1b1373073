using System;
using System.IO;

namespace AlbeMex.Utils;

public static class DownloadsHelper
{
    /// <summary>
    /// Copies the file into the user's Downloads folder, under a name that is not taken yet.
    /// </summary>
    public static void CopyToDownloads(string filePath)
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        // Does nothing if the folder exists.
        Directory.CreateDirectory(folder);
        var name = Path.GetFileNameWithoutExtension(filePath);
        var extension = Path.GetExtension(filePath);
        var destination = Path.Combine(folder, name + extension);
        // Example: with report.txt taken, the copy becomes "report (1).txt", then "report
        // (2).txt".
        for (int i = 1; File.Exists(destination); i++)
        {
            destination = Path.Combine(folder, $"{name} ({i}){extension}");
        }

        File.Copy(filePath, destination);
    }
}
