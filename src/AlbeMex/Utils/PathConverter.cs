using System.IO;

namespace AlbeMex.Utils;

public static class PathConverter
{
    /// <summary>
    /// A root or null path gives empty, so Combine returns only the file name.
    /// </summary>
    public static string GetFileDirectoryPath(string path)
    {
        return Path.GetDirectoryName(path) ?? string.Empty;
    }

    public static string GeneratePathWithExtension(string path, string extension, string fileName)
    {
        return Path.Combine(GetFileDirectoryPath(path), fileName + extension);
    }
}
