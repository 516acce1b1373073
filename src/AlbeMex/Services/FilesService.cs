/*
 * Wraps desktop file operations for the UI: an Avalonia file picker, revealing a file in the
 * platform's file manager, writing bytes to the temp folder, and cropping a panned and zoomed
 * image to a square saved as a PNG in the temp folder. CropAndSaveImage runs CalculateCropRect,
 * CropImage and SaveCroppedImage in that order and returns the saved path.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using AlbeMex.Assets;
using AlbeMex.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace AlbeMex.Services;

internal class FilesService : IFilesService
{
    public async Task<IReadOnlyList<IStorageFile>> OpenFilesAsync(List<string> patterns = null, bool allowMultiple = true)
    {
        var storageProvider = MainWindowHelper.GetStorageProvider();
        // A non-null pattern list becomes one filter with a blank name; null leaves the picker
        // unfiltered.
        var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Resources.PopupUploadAudioFilesSelect,
            AllowMultiple = allowMultiple,
            FileTypeFilter = patterns != null
                ? new List<FilePickerFileType>
                {
                    new(" ")
                    {
                        Patterns = patterns,
                    },
                }
                : null,
        });

        // A cancelled or empty selection returns null rather than an empty list.
        return files.Count >= 1 ? files : null;
    }

    public void OpenFolderAndSelectItem(string filePath)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // On Windows the path is quoted by hand inside a single argument string for explorer's
            // /select switch.
            Process.Start("explorer.exe", "/select, \"" + filePath + "\"");
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            // On Linux only the containing folder is opened; the file itself is not selected.
            Process.Start("xdg-open", [Path.GetDirectoryName(filePath)!]);
        }
        else
        {
            // Other platforms run open -R. The arguments go through ArgumentList, so the path
            // needs no manual quoting.
            var startInfo = new ProcessStartInfo("open");
            startInfo.ArgumentList.Add("-R");
            startInfo.ArgumentList.Add(filePath ?? string.Empty);
            Process.Start(startInfo);
        }
    }

    /// <summary>
    /// The temp file is named fileName plus the extension, so a second call with the same names
    /// overwrites the earlier file.
    /// </summary>
    public string SaveBlobToFile(byte[] blob, string fileName, string fileExtension)
    {
        // Identify a tmp file path for saving files.
        var tempFilePath = Path.Combine(Path.GetTempPath(), fileName + "." + fileExtension);

        // Write file down.
        File.WriteAllBytes(tempFilePath, blob);

        return tempFilePath;
    }

    public string CropAndSaveImage(Bitmap sourceImage, double widthOfContainer, double heightOfContainer, double offsetX, double offsetY, double imageScale, string fileName)
    {
        var cropRect = CalculateCropRect(widthOfContainer, heightOfContainer, offsetX, offsetY, sourceImage.PixelSize, imageScale);
        var croppedImage = CropImage(sourceImage, cropRect);
        var tempFilePath = Path.Combine(Path.GetTempPath(), fileName + "-" + StringHelper.TimestampHash() + ".png");
        SaveCroppedImage(croppedImage, tempFilePath);
        
        return tempFilePath;
    }
    
    /// <summary>
    /// Treats the image as laid out at its pixel size, centred in the container and scaled by
    /// imageScale around its centre, with offsetX and offsetY as the pan; the result is in
    /// source-pixel units. Example: a 400×300 container, an 800×600 image, scale 2 and no offset
    /// give cropSize 300, crop margins 50/0, image margins −200/−150 and paddings 400/300. That
    /// yields x=(50+200+400)/2=325, y=(0+150+300)/2=225 and a 150×150 rect, the centred square.
    /// </summary>
    private static Rect CalculateCropRect(double widthOfContainer, double heightOfContainer, double offsetX, double offsetY, PixelSize pixelSize, double imageScale)
    {
        // Define a square crop area fitting the container.
        var cropSize = Math.Min(widthOfContainer, heightOfContainer);

        // Calculate the margin of cropContainer.
        var marginLeftOfCropContainer = (widthOfContainer - cropSize) / 2;
        var marginTopOfCropContainer = (heightOfContainer - cropSize) / 2;

        // Calculate the margin of image.
        var marginLeftOfImage = (widthOfContainer - pixelSize.Width) / 2;
        var marginTopOfImage = (heightOfContainer - pixelSize.Height) / 2;

        // Calculate the padding of image.
        var paddingLeftOfImage = (pixelSize.Width * (imageScale - 1)) / 2;
        var paddingTopOfImage = pixelSize.Height * (imageScale - 1) / 2;

        var cropX = (marginLeftOfCropContainer - offsetX - marginLeftOfImage + paddingLeftOfImage) / imageScale;
        var cropY = (marginTopOfCropContainer - offsetY - marginTopOfImage + paddingTopOfImage) / imageScale;
        var cropWidth = cropSize / imageScale;
        var cropHeight = cropSize / imageScale;

        return new Rect(cropX, cropY, cropWidth, cropHeight);
    }

    private static RenderTargetBitmap CropImage(Bitmap sourceImage, Rect cropRect)
    {
        // Create a RenderTargetBitmap to hold the cropped image.
        var croppedImage = new RenderTargetBitmap(new PixelSize((int)Math.Round(cropRect.Width), (int)Math.Round(cropRect.Height)));

        // Use DrawingContext to draw the cropped portion.
        using (var context = croppedImage.CreateDrawingContext())
        {
            // Draws the source region at the target's origin at the same size, so no scaling
            // happens here.
            context.DrawImage(sourceImage, cropRect, new Rect(0, 0, cropRect.Width, cropRect.Height));
        }

        return croppedImage;
    }
    
    private static void SaveCroppedImage(RenderTargetBitmap croppedImage, string filePath)
    {
        using var fileStream = new FileStream(filePath, FileMode.Create);
        croppedImage.Save(fileStream);
    }
}
