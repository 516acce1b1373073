using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlbeMex.Services;

public interface IFilesService
{
    /// <summary>
    /// Returns null, not an empty list, when no file is picked.
    /// </summary>
    Task<IReadOnlyList<IStorageFile>> OpenFilesAsync(List<string> patterns = null, bool allowMultiple = true);

    void OpenFolderAndSelectItem(string filePath);

    string SaveBlobToFile(byte[] blob, string fileName, string fileExtension);

    /// <summary>
    /// Returns the temp-folder path of the saved PNG.
    /// </summary>
    string CropAndSaveImage(Bitmap sourceImage, double widthOfContainer, double heightOfContainer, double offsetX, double offsetY, double imageScale, string fileName);
}
