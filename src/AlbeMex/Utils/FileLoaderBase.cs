/*
 * Base for typed file loaders, whose extension check compares the dot-prefixed extension ignoring
 * case, so "notes.TXT" matches ".txt" but not "txt".
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace AlbeMex.Utils;

public abstract class FileLoaderBase<T> : IFileLoader<T>
{
    public abstract Task<T> LoadFileAsync(string filePath);

    protected bool IsFileExtensionValid(string filePath, string extension)
    {
        return Path.GetExtension(filePath)
            .Equals(extension, StringComparison.OrdinalIgnoreCase);
    }
}
