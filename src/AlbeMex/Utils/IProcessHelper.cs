using System;

namespace AlbeMex.Utils;

/// <summary>
/// Opens a link or runs a file.
/// </summary>
public interface IProcessHelper
{
    void OpenLink(Uri uri);

    void ExecuteFile(string fileName);
}
