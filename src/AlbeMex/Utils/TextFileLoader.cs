/*
 * Reads a whole text file when its extension is .json, .txt or .md in any letter case, and throws
 * InvalidDataException for any other extension.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AlbeMex.Utils;

public class TextFileLoader : FileLoaderBase<string>
{
    private readonly string[] validExtensions = { ".json", ".txt", ".md" };

    public override async Task<string> LoadFileAsync(string filePath)
    {
        foreach (string extension in validExtensions.Where(extension => IsFileExtensionValid(filePath, extension)))
        {
            return await File.ReadAllTextAsync(filePath);
        }
        
        throw new InvalidDataException("Invalid file format for JSON Loader.");
    }
}
