/*
 * Detects WAV files by their header rather than their extension: the first 12 bytes must hold
 * "RIFF" at offsets 0–3 and "WAVE" at 8–11, and the size field between them is ignored.
 */
using System;
using System.IO;
using Sentry;

namespace AlbeMex.Utils;

public static class FileUtils
{
    public static bool IsWavFile(string filePath)
    {
        try
        {
            using FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            var fileBytes = new byte[12];
            int bytesRead = fs.Read(fileBytes, 0, 12);

            if (bytesRead != 12) return false;

            if (fileBytes[0] != 'R' || fileBytes[1] != 'I' || fileBytes[2] != 'F' || fileBytes[3] != 'F') return false;

            if (fileBytes[8] != 'W' || fileBytes[9] != 'A' || fileBytes[10] != 'V' || fileBytes[11] != 'E') return false;

            return true;
        }
        catch (Exception e)
        {
            // Any failure to open or read, such as a missing file or denied access, is logged with
            // the path and reported as not a WAV file.
            var exception = new Exception("file path: " + filePath, e);
            SentrySdk.CaptureException(exception);
            App.Logger.PrintExceptionDetails(exception);
            return false;
        }
    }
}
